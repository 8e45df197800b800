/*
 * Loads a line-based definition file into a tree of items, lets callers query and edit it, and
 * writes it back out in the same line form. Read classifies each trimmed line and keeps a current
 * target list, which moves into a section or item's children as headers and parent items appear;
 * top-level statements and sections go straight into this list. Lookups such as Channels or
 * Scalings rescan the top level for the matching section each time they are read, so they return
 * null until that section exists. Scalings and bit masks get delegates back into this object, so
 * they can resolve SET variables and CAN bit positions while being parsed.
 */
using System;
using System.IO;
using System.Collections.Specialized;

using ValviDor.Framework.UnitsOfMeasure;

namespace ValviDor.Framework.DataPro
{
	/// <summary>
	/// This class reads, interprets and writes definition files.
	/// </summary>
	[Serializable]
	public class DefinitionFile : SectionList
	{
		public DefinitionFile()
		{
		}

		/// <summary>
		/// Holds the message of the last exception caught by Read or Write; it is never cleared, so
		/// it may describe an earlier call.
		/// </summary>
		public string LastError
		{
			get; set;
		}

		public SectionList Channels
		{
			get { return this.GetSectionList(SectionItem.SectionType.Channels); }
		}
		public SectionList Recorder
		{
			get { return this.GetSectionList(SectionItem.SectionType.Recorder); }
		}
		public SectionList Scalings
		{
			get { return this.GetSectionList(SectionItem.SectionType.Scalings); }
		}
		public SectionList CanMessages
		{
			get { return this.GetSectionList(SectionItem.SectionType.CanMessages); }
		}
		public SectionList BitChannels
		{
			get { return this.GetSectionList(SectionItem.SectionType.BitChannels); }
		}
		public SectionList Inputs
		{
			get { return this.GetSectionList(SectionItem.SectionType.Inputs); }
		}
		public SectionList Views
		{
			get { return this.GetSectionList(SectionItem.SectionType.Views); }
		}
		/// <summary>
		/// Inserts before the first section of type before, or, once a section of type after has
		/// been passed, before the next section or the next item whose IsDoneStatement is true; if
		/// neither is found nothing is inserted. Example: with NEW_DEFINITION, Channels, Scalings,
		/// DONE and after = Scalings, the loop sets afterFlag at index 2 and inserts at index 3.
		/// </summary>
		public void InsertSection(SectionItem insert, SectionItem.SectionType before, SectionItem.SectionType after)
		{
			SectionItem section = null;
			bool afterFlag = false;

			for (int index = 0; index < this.Count; index++)
			{
				if (this[index] is SectionItem)
				{
					section = this[index] as SectionItem;

					if (afterFlag || ((before != SectionItem.SectionType.NoType) && (section.GetSectionType() == before)))
					{
						this.Insert(index, insert);
						break;
					}
					else if ((after != SectionItem.SectionType.NoType) && (section.GetSectionType() == after))
						afterFlag = true;
				}
				else if (afterFlag && this[index].IsDoneStatement)
				{
					this.Insert(index, insert);
					break;
				}
			}
		}
		protected SectionItem GetSection(SectionItem.SectionType stype)
		{
			SectionItem target = null;

			foreach (BaseItem item in this)
			{
				if (item is SectionItem)
				{
					target = item as SectionItem;
					if (target.GetSectionType() == stype)
						return target;
				}
			}

			return null;
		}
		private SectionList GetSectionList(SectionItem.SectionType stype)
		{
			SectionItem target = this.GetSection(stype);

			if (target != null)
				return target.Items;

			return null;
		}
		/// <summary>
		/// Searches Channels first and then Recorder, and returns the first SetItem with this name;
		/// on a miss, value stays 0 and the result is false. ScalingItem receives this method as a
		/// delegate during Read, so a SET line is only found if it was read earlier.
		/// </summary>
		public bool GetVariable(string name, out int value)
		{
			value = 0;
			foreach (SectionList list in new SectionList[] { this.Channels, this.Recorder })
			{
				if (list != null && list.Count > 0)
				{
					BaseItem item = list[name];
					if (item != null)
					{
						SetItem setItem = item as SetItem;
						if (setItem != null)
						{
							value = setItem.Value;
							return (true);
						}
					}
				}
			}
			return (false);
		}
		/// <summary>
		/// Uses the same search order as GetVariable and changes only the first match; it returns
		/// false if no SetItem has the name, and adds nothing.
		/// </summary>
		public bool SetVariable(string name, int value)
		{
			foreach (SectionList list in new SectionList[] { this.Channels, this.Recorder })
			{
				if (list != null && list.Count > 0)
				{
					BaseItem item = list[name];
					if (item != null)
					{
						SetItem setItem = item as SetItem;
						if (setItem != null)
						{
							setItem.Value = value;
							return (true);
						}
					}
				}
			}
			return (false);
		}
		public bool IsEmpty
		{
			// True when either the Channels or the Scalings section is missing, which is different
			// from a section that has no items.
			get { return this.Channels == null || this.Scalings == null; }
		}
		public bool IsDefault
		{
			get
			{
				if (this.IsEmpty) return (false);
				// A file with both sections present but both empty, the shape CreateDefault
				// builds, counts as default.
				return this.Channels.Count == 0 && this.Scalings.Count == 0;
			}
		}
		/// <summary>
		/// Replaces all content with a minimal skeleton: a NEW_DEFINITION header, empty Channels
		/// and Scalings sections, and DONE.
		/// </summary>
		public void CreateDefault()
		{
			Empty();

			Add(new StatementItem("NEW_DEFINITION"));
			Add(new SectionItem(SectionItem.SectionType.Channels));
			Add(new SectionItem(SectionItem.SectionType.Scalings));
			Add(new StatementItem("DONE"));
		}
		public void Empty()
		{
			Clear();
		}
		/// <summary>
		/// Clears the current content even if reading fails later; on an exception, the items
		/// parsed so far stay, LastError is set and the result is false.
		/// </summary>
		public virtual bool Read(StreamReader reader)
		{
			if (reader == null) return (false);

			Empty();

			bool result = false;

			try
			{
				string statement = string.Empty;
				BaseItem item = null;
				SectionList list = null;
				SectionList canMultiplex = null;
				// Numbers channels in file order, starting at 0 for each read.
				UInt16 index = 0;

				while (!reader.EndOfStream)
				{
					statement = reader.ReadLine().Trim();
					item = null;

					if (BlankItem.IsStatement(statement))
						item = new BlankItem();
					else if (CommentItem.IsStatement(statement))
						item = new CommentItem();
					else if (SectionItem.GetSectionType(statement) == SectionItem.SectionType.NoType)
					{
						if (list == null)
							item = new StatementItem();
						else if (list == this.Channels)
						{
							if (ChannelItem.IsStatement(statement))
								item = new ChannelItem(index++);
							else if (SetItem.IsStatement(statement))
								item = new SetItem();
						}
						else if (list == this.Scalings)
						{
							if (ScalingItem.IsStatement(statement))
								item = new ScalingItem(this.GetVariable);
						}
						else if (list == this.Recorder)
						{
							if (RecordItem.IsStatement(statement))
								item = new RecordItem();
							else if (SetItem.IsStatement(statement))
								item = new SetItem();
						}
						else if (list == this.Views)
						{
							if (ViewItem.IsStatement(statement))
								item = new ViewItem();
						}
						else if (list == this.Inputs)
						{
							if (InputItem.IsStatement(statement))
								item = new InputItem();
						}
						else if (list == this.CanMessages)
						{
							if (CanMessageItem.IsStatement(statement))
							{
								item = new CanMessageItem();
								canMultiplex = item.Items;
							}
						}
						else if (list == this.BitChannels)
						{
							if (BitChannelItem.IsStatement(statement))
							{
								item = new BitChannelItem();
							}
						}

						// Lines not claimed by the current section are tried as CAN or bit-channel
						// lines anywhere; a CAN message or bit channel switches list back to its
						// section, and a multiplex line switches into the last CAN message's
						// children.
						if (item == null)
						{
							if (CanMessageItem.IsStatement(statement))
							{
								item = new CanMessageItem();
								canMultiplex = item.Items;
								list = this.CanMessages;
							}
							else if (CanChannelItem.IsStatement(statement))
								item = new CanChannelItem();
							else if (CanMultiplexItem.IsStatement(statement))
							{
								item = new CanMultiplexItem();
								list = canMultiplex;
							}
							else if (BitChannelItem.IsStatement(statement))
							{
								item = new BitChannelItem();
								list = this.BitChannels;
							}
							else if (BitMaskItem.IsStatement(statement))
								item = new BitMaskItem(new BitMaskItem.StartBitDelegate(this.GetBitMaskStartBit));
							else
								item = new StatementItem();
						}
					}
					else
					{
						// A section header starts a new target list, the new section's items; if
						// the section has no item list, the line is skipped.
						item = new SectionItem();

						if (list != null)
							item.Parent = list.Parent;

						list = item.Items;

						if (list == null) continue;
					}

					if (item != null && item.Parse(statement))
					{
						// Parsed statements and sections always go to the top level with no
						// parent, except HEX, which only marks the current list as hexadecimal so
						// WriteSection can write it back.
						if (list == null || item is StatementItem || item is SectionItem)
						{
							if (item.IsHexStatement)
							{
								if (list != null)
									list.Hexadecimal = true;
							}
							else
							{
								this.Add(item);
								item.Parent = null;
							}
						}
						else if (list != null)
						{
							// An item with children becomes the new target, so following lines
							// nest under it until another header or switch moves list.
							list.Add(item);
							item.Parent = list.Parent;

							if (item.Items != null)
								list = item.Items;
						}
					}
				}
				result = true;
			}
			catch (Exception ex)
			{
				this.LastError = ex.Message;
			}

			return (result);
		}
		public bool Read(string path)
		{
			if (string.IsNullOrEmpty(path)) return (false);
			if (!File.Exists(path)) return (false);

			bool result = false;

			try
			{
				using (StreamReader stream = new StreamReader(path))
				{
					result = this.Read(stream);
				}
			}
			catch (Exception ex)
			{
				this.LastError = ex.Message;
			}

			return (result);
		}
		/// <summary>
		/// Writes a HEX line before a hexadecimal list, then writes each item's text and recurses
		/// into its children depth-first. Children are written even when their parent line is
		/// filtered out.
		/// </summary>
		protected void WriteSection(StreamWriter writer, SectionList section)
		{
			if (section.Hexadecimal)
				writer.WriteLine("HEX");

			foreach (BaseItem item in section)
			{
				if (!DataPro.BaseItem.FilterComments || !(item is CommentItem || item is BlankItem))
					writer.WriteLine(item);

				if (item.Items != null)
					this.WriteSection(writer, item.Items);
			}
		}
		/// <summary>
		/// Sets the shared static FilterComments flag, so comment and blank lines are dropped while
		/// noComments is true, and clears it to false afterwards whatever the outcome. The writer
		/// is closed here, so the caller cannot keep writing to it.
		/// </summary>
		public virtual bool Write(StreamWriter writer, bool noComments)
		{
			if (writer == null) return (false);

			bool result = false;
			DataPro.BaseItem.FilterComments = noComments;
			
			try
			{
				WriteSection(writer, this);
				writer.Flush();
				writer.Close();

				result = true;
			}
			catch (Exception ex)
			{
				this.LastError = ex.Message;
			}

			DataPro.BaseItem.FilterComments = false;
			return (result);
		}
		/// <summary>
		/// Creates any missing folders in the path first, then writes through a new StreamWriter.
		/// </summary>
		public bool Write(string path, bool noComments)
		{
			if (string.IsNullOrEmpty(path)) return (false);

			string dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
				Directory.CreateDirectory(dir);

			bool result = false;

			try
			{
				using (StreamWriter stream = new StreamWriter(path))
				{
					result = this.Write(stream, noComments);
				}
			}
			catch (Exception ex)
			{
				this.LastError = ex.Message;
			}

			return (result);
		}
		/// <summary>
		/// Returns the first scaling whose channel name matches, ignoring case; returns null for an
		/// empty name or a missing Scalings section.
		/// </summary>
		public ScalingItem GetScaling(string channelName)
		{
			if (string.IsNullOrEmpty(channelName) || this.Scalings == null) return(null);

			ScalingItem scale = null;

			foreach (BaseItem item in this.Scalings)
			{
				if (item is ScalingItem)
				{
					scale = item as ScalingItem;
					if (scale.ChannelName.Equals(channelName, StringComparison.InvariantCultureIgnoreCase))
						return (scale);
				}
			}
			return (null);
		}
		/// <summary>
		/// Gathers the names of all scalings for the channel; returns an empty collection rather
		/// than null when nothing matches.
		/// </summary>
		public StringCollection GetScalingNames(string channelName)
		{
			StringCollection coll = new StringCollection();

			if (!string.IsNullOrEmpty(channelName))
			{
				if (this.Scalings != null)
				{
					ScalingItem scale = null;

					foreach (BaseItem item in this.Scalings)
					{
						if (item is ScalingItem)
						{
							scale = item as ScalingItem;
							if (scale.ChannelName.Equals(channelName, StringComparison.InvariantCultureIgnoreCase))
								coll.Add(scale.Name);
						}
					}
				}
			}
			return(coll);
		}
		/// <summary>
		/// Rescales a clone, so the stored scaling, views and variables stay unchanged.
		/// </summary>
		public ScalingItem RescaleItem(string channelName, UnitsOfMeasure.UnitType ut)
		{
			ScalingItem scaling = this.GetScaling(channelName);
			if (scaling == null) return (null);

			ScalingItem clone = scaling.Clone() as ScalingItem;
			clone.Rescale(ut);
			return (clone);
		}
		/// <summary>
		/// Changes the stored scaling in place and returns it, or null if the channel has no
		/// scaling.
		/// </summary>
		public ScalingItem Rescale(string channelName, UnitsOfMeasure.UnitType ut)
		{
			ScalingItem scaling = this.GetScaling(channelName);
			if (scaling == null) return (null);

			// The name is saved before Rescale, because the view is matched against the old name
			// and then switched to the new one.
			string name = scaling.Name;
			scaling.Rescale(ut);

			// Only a view with the channel's name that uses this scaling is updated; its picture
			// is rebuilt from the rescaled scaling.
			ViewItem view = this.Views?[channelName] as ViewItem;
			if (view != null &&						  //in list of Views
				string.Compare(view.ScalingName, name, true) == 0)	//used by View
			{
				view.ScalingName = scaling.Name;
				view.Picture = scaling.GetPicture(view.Picture);
			}

			//update any variable calibrations from source "Out"
			foreach (CalibPoint point in scaling._calib ?? new CalibPoint[0])
			{
				if (point.Out.IsVariable())
					this.SetVariable(point.Out.Variable, point.Out.Value);
			}
			return (scaling);
		}
		/// <summary>
		/// Rescales temperature, pressure and velocity scalings whose units do not suit the locale:
		/// temperature becomes Fahrenheit for US and Celsius otherwise; pressure and velocity
		/// become bar and km/h for EC, and psi and mph otherwise. Returns true if any Rescale was
		/// called.
		/// </summary>
		public bool Localize(Locale loc)
		{
			if (this.Scalings == null || this.Scalings.Count == 0) return (false);

			bool changed = false;
			ScalingItem scaling = null;

			foreach (BaseItem item in this.Scalings)
			{
				if (item is ScalingItem)
				{
					scaling = item as ScalingItem;

					if (scaling.Units.IsQuantity(QuantityType.Temperature))
					{
						if (loc != Locale.US && !scaling.Units.IsUnitType(UnitType.Celsius))
						{
							this.Rescale(scaling.ChannelName, UnitType.Celsius);
							changed = true;
						}
						else if (loc == Locale.US && !scaling.Units.IsUnitType(UnitType.Fahrenheit))
						{
							this.Rescale(scaling.ChannelName, UnitType.Fahrenheit);
							changed = true;
						}
					}
					else if (scaling.Units.IsQuantity(QuantityType.Pressure))
					{
						if (loc != Locale.EC && !scaling.Units.IsUnitType(UnitType.PoundsPerSquareInch))
						{
							this.Rescale(scaling.ChannelName, UnitType.PoundsPerSquareInch);
							changed = true;
						}
						else if (loc == Locale.EC && !scaling.Units.IsUnitType(UnitType.Bar))
						{
							this.Rescale(scaling.ChannelName, UnitType.Bar);
							changed = true;
						}
					}
					else if (scaling.Units.IsQuantity(QuantityType.Velocity))
					{
						if (loc != Locale.EC && !scaling.Units.IsUnitType(UnitType.MilesPerHour))
						{
							this.Rescale(scaling.ChannelName, UnitType.MilesPerHour);
							changed = true;
						}
						else if (loc == Locale.EC && !scaling.Units.IsUnitType(UnitType.KilometersPerHour))
						{
							this.Rescale(scaling.ChannelName, UnitType.KilometersPerHour);
							changed = true;
						}
					}
				}
			}
			return (changed);
		}
		/// <summary>
		/// Matches only BitChannelItem entries by name, ignoring case.
		/// </summary>
		public bool IsBitChannel(string chName)
		{
			if (this.BitChannels == null || this.BitChannels.Count == 0) return (false);

			int index = BitChannels.FindIndex(delegate(BaseItem item)
			{
				return (item is BitChannelItem && item.Name.Equals(chName, StringComparison.InvariantCultureIgnoreCase));
			});

			return (index > -1);
		}
		public BitChannelItem GetBitChannel(string chName)
		{
			if (this.BitChannels == null || this.BitChannels.Count == 0) return (null);

			BaseItem item = BitChannels.Find(delegate(BaseItem bitChannelItem)
			{
				return (bitChannelItem is BitChannelItem && bitChannelItem.Name.Equals(chName, StringComparison.InvariantCultureIgnoreCase));
			});

			// Find returns null when nothing matches, so the cast yields null.
			return ((BitChannelItem)item);
		}
		/// <summary>
		/// Finds the CAN channel with the same name as the bit mask's parent bit channel, searching
		/// all CAN messages and their nested lists.
		/// </summary>
		public CanChannelItem GetBitCanChannel(BitMaskItem bmItem)
		{
			BitChannelItem bcItem = bmItem.Parent as BitChannelItem;

			return (FindCanChannel(this.CanMessages, bcItem.Name));
		}
		/// <summary>
		/// Passed to BitMaskItem as its delegate. With relative true, it turns the absolute
		/// startBit into an offset from the CAN channel's start bit; otherwise it ignores startBit
		/// and returns the absolute bit for the mask's RelStartBit.
		/// </summary>
		public byte GetBitMaskStartBit(BitMaskItem bmItem, bool relative, byte startBit)
		{
			CanChannelItem canChannel = this.GetBitCanChannel(bmItem);

			if (relative)
				return (BitAbsoluteToRelative(canChannel, startBit));

			return (BitRelativeToAbsolute(canChannel, bmItem));
		}
		/// <summary>
		/// Depth-first search through nested item lists; a matching CanChannelItem is returned at
		/// once, and a CAN channel's own children are never searched.
		/// </summary>
		public CanChannelItem FindCanChannel(SectionList items, string Name)
		{
			CanChannelItem item = null;
			foreach (BaseItem baseItem in items)
			{
				if (baseItem is CanChannelItem)
				{
					item = baseItem as CanChannelItem;
					if (item.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase))
						return (item);

					continue;
				}
				if (baseItem.Items != null)
				{
					item = this.FindCanChannel(baseItem.Items, Name);
					if (item != null)
						return (item);
				}
			}
			return (null);
		}
		/// <summary>
		/// Intel adds the offset; for example, StartBit 8 with RelStartBit 3 gives 11. Any other
		/// format walks back through revBits; for example, StartBit 12 sits at index 11, so
		/// RelStartBit 2 gives revBits[9], which is 14.
		/// </summary>
		private byte BitRelativeToAbsolute(CanChannelItem ccItem, BitMaskItem bmItem)
		{
			if (ccItem.Format == ByteFormat.Intel)
				return ((byte)(ccItem.StartBit + bmItem.RelStartBit));

			int index = Array.FindIndex<byte>(revBits, delegate(byte bits) { return (bits == ccItem.StartBit); });
			return (revBits[index - bmItem.RelStartBit]);
		}
		/// <summary>
		/// The inverse of BitRelativeToAbsolute: Intel gives 11 - 8 = 3; otherwise index 11 for
		/// StartBit 12, minus index 9 for bit 14, gives 2.
		/// </summary>
		private byte BitAbsoluteToRelative(CanChannelItem ccItem, byte startBit)
		{
			if (ccItem.Format == ByteFormat.Intel)
				return ((byte)(startBit - ccItem.StartBit));

			int startIndex = Array.FindIndex<byte>(revBits, delegate(byte bits) { return (bits == ccItem.StartBit); });
			int targetIndex = Array.FindIndex<byte>(revBits, delegate(byte bits) { return (bits == startBit); });
			return ((byte)(startIndex - targetIndex));
		}
		/// <summary>
		/// Table of the 64 bit numbers that both non-Intel conversions search by value and step
		/// through by index.
		/// </summary>
		private static byte[] revBits = new byte[]
		{7, 6, 5, 4, 3, 2, 1, 0,
		15, 14, 13, 12, 11, 10, 9, 8,
		23, 22, 21, 20, 19, 18, 17, 16,
		31, 30, 29, 28, 27, 26, 25, 24,
		39, 38, 37, 36, 35, 34, 33, 32,
		47, 46, 45, 44, 43, 42, 41, 40,
		55, 54, 53, 52, 51, 50, 49, 48,
		63, 62, 61, 60, 59, 58, 57, 56};
	}
}
