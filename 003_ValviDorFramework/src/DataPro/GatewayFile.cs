using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System;
using ValviDor.Framework.UnitsOfMeasure;


namespace ValviDor.Framework.DataPro
{
	/// <summary>
	/// A Definition file specifically geared to CAN Senders.
	/// </summary>
	public class GatewayFile : DefinitionFile
	{
		public GatewayFile()
		{
			GatewayFile.CreateGatewayTemplate(this, true);
			this.DefaultFormat					= ByteFormat.Intel;
		}

		private static void CreateGatewayTemplate(DefinitionFile dFile, bool bitChannels)
		{
			dFile.Add(new StatementItem("NEW_DEFINITION"));
			dFile.Add(new SectionItem(SectionItem.SectionType.Channels));
			SectionItem section			  = null;
			if (bitChannels) {
				section					  = new SectionItem(SectionItem.SectionType.BitChannels);
				section.Items.Hexadecimal = true;						// If a new channel is added
				dFile.Add(section);
				dFile.Add(new StatementItem("DECIMAL"));
			}
			dFile.Add(new SectionItem(SectionItem.SectionType.Scalings));
			dFile.Add(new SectionItem(SectionItem.SectionType.Inputs));
			section							= new SectionItem(SectionItem.SectionType.CanMessages);
			section.Items.Hexadecimal		= true;							// If a new channel is added
			dFile.Add(section);
			dFile.Add(new StatementItem("DECIMAL"));
			dFile.Add(new StatementItem("DONE"));
		}

		public bool Extended { get; set; }

		public ByteFormat DefaultFormat { get; set; }

		/// <summary>
		/// Builds a the different sections by coping the item from the complete list of CAN messages. 
		/// The input parameter gwFile will have the sections built from the message data.
		/// </summary>
		private void BuildSections(SectionList items, DefinitionFile gwFile, bool bitChannels)
		{
			ChannelItem chItem				= null;
			InputItem inItem				= null;
			ScalingItem scItem				= null;
			BitChannelItem bcItem			= null;
			CanMessageItem cmItem			= null;
			
			foreach (BaseItem bItem in items) {
				if (bItem is CanMessageItem) {					// Message of course must be present in the CAN Messages section
														// Parent channel with the same name as the Multiplex signal
					cmItem					= bItem as CanMessageItem;
					string comText;
					if (!string.IsNullOrEmpty(bItem.CommentText)) {
						comText				= string.Format("{0} ({1})", bItem.CommentText, cmItem.IDString2);
					} else {
						comText				= string.Format("({0})", cmItem.IDString2);
					}
					comText					= CommentItem.MakeComment(comText);
		
					gwFile.Channels.Add(new CommentItem(comText));
					gwFile.Inputs.Add(new CommentItem(comText));
					gwFile.Scalings.Add(new CommentItem(comText));
					if (bitChannels) gwFile.BitChannels.Add(new CommentItem(comText));
					gwFile.CanMessages.Add(new CommentItem(comText));
					// The same message object is shared with the output file; it is not a copy.
					// Its sub-items are walked afterwards by the recursive call below.
					gwFile.CanMessages.Add(bItem);							// The message comments are excluded. Comments are added by the sender.
				}
					
				// Items must be exist in the respective streams
				if (bItem is CanChannelItem && Channels != null && Inputs != null && Scalings != null) {
					chItem				= Channels[bItem.Name] as ChannelItem;
					inItem				= Inputs[bItem.Name] as InputItem;
					scItem				= GetScaling(bItem.Name);
					if (chItem != null && inItem != null && scItem != null) {
						gwFile.Channels.Add(chItem);
						gwFile.Inputs.Add(inItem);
						gwFile.Scalings.Add(scItem);

						// If the input is a wheelspeed, the CM output conversion scaling is also required to access the wheel velocity via the serial interface.
						// The wheelspeed raw output unit is mm/sec. The serial interface outputs cm/sec.
						if (scItem.ChannelName.Equals("WSPD", System.StringComparison.InvariantCultureIgnoreCase)) {
							gwFile.Scalings.Add(this.CreateWheelSpeedCMScaling(scItem));
						}
					}

					bcItem				= GetBitChannel(bItem.Name);
					if (bitChannels && bcItem != null) {
						gwFile.BitChannels.Add(bcItem);
					}
				}
				
				if (bItem.Items != null) {
					this.BuildSections(bItem.Items, gwFile, bitChannels);
				}
			}
		}

		/// <summary>
		/// Create a scaling item that will convert the wheelspeed in mm/sec to cm/sec.
		/// The wheelspeed output of the serial interface is in cm/sec.
		/// </summary>
		private ScalingItem CreateWheelSpeedCMScaling(ScalingItem wspd)
		{
			ScalingItem	scItem					= new ScalingItem(wspd);
			scItem.Units.SetUnit(UnitType.CentimetersPerSecond);
			scItem.Factor						= 1;
			// The limits are converted from the source units to cm/sec and rounded to whole
			// numbers.
			scItem.MaxOutValue					= (int)Math.Round(wspd.Units.Convert(UnitType.CentimetersPerSecond, wspd.MaxOutValue));
			scItem.MinOutValue					= (int)Math.Round(wspd.Units.Convert(UnitType.CentimetersPerSecond, wspd.MinOutValue));
			for (int i = 0; i < scItem._calib.Length; i++) {
				// For wheelspeed raw output is in mm/sec. The scaling is multiply a number (legacy reasons). That is in cm/sec in the underlying control system.
				// Hence must divide by the scaling factor to get the value in mm/sec.
				scItem._calib[i].Out.Value		= (int)Math.Round(wspd.Units.Convert(UnitType.CentimetersPerSecond, (wspd._calib[i].Out.Value * wspd.Factor)));
			}
			return scItem;
		}

		public static void RecursiveSort(SectionList items)
		{
			foreach (BaseItem bItem in items) {
				if (bItem.Items != null)
					GatewayFile.RecursiveSort(bItem.Items);
			}
			items.Sort(new Comparison<BaseItem>(GatewayFile.CompareItem));
		}

		public static void RecursiveSort(SectionList items, Comparison<BaseItem> method)
		{
			foreach (BaseItem bItem in items) {
				if (bItem.Items != null)
					GatewayFile.RecursiveSort(bItem.Items, method);
			}
			items.Sort(method);
		}

		/// <summary>
		/// Returns all channel items that share data bits with muxItem.
		/// </summary>
		public static void GetOverlapList(ref SectionList overlaps, SectionList parent, CanMultiplexItem muxItem)
		{
			ulong bmap = muxItem.DataBitMap;
			foreach (BaseItem bItem in parent) {
				// Recurses into all descendants, so channels nested inside multiplexes are also
				// collected.
				if (bItem is CanChannelItem && (bmap & (bItem as CanChannelItem).DataBitMap) > 0) {
					overlaps.Add(bItem);
				}
				if (bItem.Items != null) {
					GatewayFile.GetOverlapList(ref overlaps, bItem.Items, muxItem);
				}
			}	
		}

		/// <summary>
		/// Returns all channel items that share data bits with chItem.
		/// </summary>
		public static void GetOverlapList(ref SectionList overlaps, SectionList parent, CanChannelItem chItem, string name)
		{
			ulong bmap = chItem.DataBitMap;
			foreach (BaseItem bItem in parent) {
				if (bItem is ICanBusData) {
					// Only direct children are checked, and the named item itself is skipped.
					if (name.Equals(bItem.Name))
						continue;
					if ((bmap & (bItem as ICanBusData).DataBitMap) > 0) {
						overlaps.Add(bItem);
					}
				}
			}	
		}

		public int MessageCount(uint ID)
		{
			return this.CanMessages.FindAll(delegate(BaseItem msg) {return msg is CanMessageItem && (msg as CanMessageItem).ID == ID;}).Count;
		}

		/// <summary>
		/// Get the number of times a channel name exists.
		/// </summary>
		public int ChannelCount(SectionList items, string chName)
		{
			if (items == null) return 0;
			int count						= 0;
			foreach (BaseItem bItem in items) {
				if (bItem is IChannelItem && bItem.Name.Equals(chName)) {
					++count;
				}
				if (bItem.Items != null)
					count					+= this.ChannelCount(bItem.Items, chName);
			}
			return count;
		}

		/// <summary>
		/// Get the total number of CAN channels that exist.
		/// </summary>
		public int TotalChannels(SectionList items)
		{
			int count						= 0;
			foreach (BaseItem bItem in items) {
				if (bItem is CanChannelItem)
					count++;
				if (bItem.Items != null)
					count					+= this.TotalChannels(bItem.Items);
			}
			return count;
		}

		/// <summary>
		/// Clone the source channel to make a new, unique name channel. Note that the 
		/// Channel, Scaling and Input sections are cloned as well.
		/// </summary>
		public CanChannelItem CloneCanChannel(CanChannelItem srcItem, string newName)
		{
			string srcName					= srcItem.Name;														// Orginal Name
			ChannelItem channel				= new ChannelItem(Channels[srcName] as ChannelItem);
			InputItem input					= new InputItem(Inputs[srcName]);
			ScalingItem scaling				= new ScalingItem(GetScaling(srcName));
			CanChannelItem newItem			= new CanChannelItem(srcItem);
			channel.Name					= newName;
			input.Name						= newName;
			scaling.ChannelName				= newName;
			scaling.Name					= scaling.AssembleScalingName();
			newItem.Name					= newName;

			Channels.Add(channel);																				// Update all dependant sections to account for the new name.
			Inputs.Add(input);
			Scalings.Add(scaling);

			return newItem;

		}

		/// <summary>
		/// Remove the support for the can input. This should be usefull where the user is changing a STANDARD can channel to a bitmask.
		/// All channels must have all channel defenitions (CHANNEL, INPUT, SCALING). This should guarantee its removal.
		/// </summary>
		public void RemoveCanChannelSupport(CanChannelItem chItem)
		{
			string Name						= chItem.Name;
			BaseItem bItem					= Channels[Name];
			if (bItem != null) Channels.Remove(bItem);

			bItem							= Inputs[Name];
			if (bItem != null) Inputs.Remove(bItem);

			bItem							= GetScaling(Name);
			if (bItem != null) Scalings.Remove(bItem);
		}
		
		/// <summary>
		/// Gets the map of used data bits for the root item which must be a message or multiplex item.
		/// Exclude may be used to exclude a particular named item and all its descendents.
		/// </summary>
		/// <param name="newMultiplex">Setting if the multiplex is new (for checking overlaps with other multiplexed messages);</param>
		public static ulong GetMessageDataAllocation(BaseItem root, string exclude, bool newMultiplex)
		{
			ulong bmap							= 0;
			if (root is CanMessageItem) {
				// A message passes recursive as true unless the multiplex is new, so every nested
				// channel and multiplex counts. For a new multiplex only the message's top-level
				// items are gathered.
				GetDataBitMap(root.Items, ref bmap, !newMultiplex, exclude);	// From the first overlap point in a multiplex, all channels are tested for overlaps
			} else if (root is CanMultiplexItem) {
				// For a multiplex, the siblings in its parent and its own direct children are
				// gathered without recursion. Channels inside sibling multiplexes are not counted,
				// because they share bits only in different modes.
				GetDataBitMap(root.Parent.Items, ref bmap, false, exclude);		// Indescriminantly test all parents and siblings
				GetDataBitMap(root.Items, ref bmap, false, exclude);						// Do NOT include children
			}
			return bmap;
		}

		/// <summary>
		/// Returns the data bit allocation of channels in the given message outside of any mask or multiplex.
		/// </summary>
		public static ulong GetStandardAllocation(CanMessageItem msgItem)
		{
			ulong bmap						= 0;
			ICanBusData chItem				= null;
			foreach (BaseItem bItem in msgItem.Items) {
				if (bItem is CanChannelItem) {
					chItem					= bItem as ICanBusData;
					bmap					|= chItem.DataBitMap;
				}
			}
			return bmap;
		}

		/// <summary>
		/// Returns the map of channels within and including all multiplexes
		/// </summary>
		public static ulong GetMultiplexAllocation(CanMessageItem msgItem)
		{
			ulong bmap						= 0;
			foreach (BaseItem bItem in msgItem.Items) {
				if (bItem is CanMultiplexItem) {
					GetDataBitMap(bItem.Items, ref bmap, false, null);
				}
			}
			return bmap;
		}


		/// <summary>
		/// Returns true if the data wiith within a message or multiplex overlaps the bits used within the channel.
		/// </summary>
        public static bool ChannelOverlapsExist(BaseItem root, CanChannelItem chItem, string exclude, bool newMultiplex)
        {
			ulong bmap						= GetMessageDataAllocation(root, exclude, newMultiplex);
			return (bmap & chItem.DataBitMap) != 0;																// Compare in a bitmap comparison
		}

		/// <summary>
		/// Returns true if the data overlaps within the message and overlaps the parent channel. The parent
		/// channel accounts for all data in use */
		/// If a bit mask is passed as the "root" then all other bit masks are tested for bit overlaps. For 
		/// multiplex sections the siblings are also searched.
		/// </summary>
		public bool BitChannelOverlapsExist(CanChannelItem ccItem, BitMaskItem bmItem, string exclude)
        {
			ulong pbmap						= ccItem.DataBitMap;													// Parent's bitmap

			// Test against CAN channel size. Bit mask exceeds CAN channel. Conditions are:
			// 1. CAN channel bits < (bmItem start bit + relative start bit + bit count - 1)
			// 2. Bit mask lower bits (start bit) less than CAN channel start bit (channel overflow)
			if (bmItem.BitCount > (ccItem.BitCount - (bmItem.StartBit - ccItem.StartBit)))		return true;	// Exceeds container channel size
			// Every bit of the mask must also be set in the container's map. A mask bit outside
			// the channel counts as an overlap even when the size test above passes.
			if ((pbmap & bmItem.DataBitMap) != bmItem.DataBitMap)								return true;	// Container channel mask DOES NOT contain mask
			// Search for bit masks in sibling channels
			foreach (BaseItem bItem in bmItem.Parent.Items)
			{
				if (bItem is BitMaskItem && (!bItem.Name.Equals(exclude)))
				{
					if ((bmItem.DataBitMap & (bItem as BitMaskItem).DataBitMap) != 0)	return true;		// Channel overlaps with bit channel
				}
			}

			return false;			// Channels do not overlap or exceeds CAN channel
		}


		/// <summary>
		/// Removes all blank or commentTest items from a streeam
		/// </summary>
		public static void RemoveBlanks(SectionList items)
		{
			// Remove any blanks and comments
			for (int i = items.Count - 1; i >= 0; i--) {
				if (items[i].Items != null)		// Check descendents
					GatewayFile.RemoveBlanks(items[i].Items);
				if (items[i] is BlankItem || items[i] is CommentItem)
					items.RemoveAt(i);
			}

		}

		/// <summary>
		/// Recursive add a new unique ID to the all CAN channels. Note that if message channels are BitMask, their bit channels too require unique IDs.
		/// </summary>
		/// <param name="items"></param>
		/// <param name="ID"></param>
		private int AddUniqueID(SectionList items, int ID)
		{
			foreach (BaseItem bItem in items) {

				// Add unique ID if a Bit Channel
				if (bItem is IChannelItem) {
					(bItem as IChannelItem).UniqueID					= ++ID;
				}

				// If a bit channel, check to see if it contains bit channels and add unique IDs recursively.
				if (bItem is CanChannelItem && this.IsBitChannel(bItem.Name)) {
					BitChannelItem bcItem							= this.GetBitChannel(bItem.Name);
					// The bit channel's masks continue counting from this channel's ID.
					ID												= AddUniqueID(bcItem.Items, ID);
				}

				if (bItem.Items != null) {
					// Child lists continue the count, so IDs are unique across the file.
					ID								= AddUniqueID(bItem.Items, ID);
				}
			}
			return ID;
		}

		public override bool Write(StreamWriter writer, bool noComments)
		{
			DefinitionFile		gwFile	= new DefinitionFile();					// Want to create in another definition file so not to pollute the internal structure
			
			// Add comments to target def file
			if (!noComments) {
				string[] header					= GetHeader();
				foreach (string line in header) {
					// The header comments are rebuilt from the current file, because gwFile is a
					// new definition file written in place of this one.
					gwFile.Add(new CommentItem("\\ " + line));
				}
				gwFile.Add(new BlankItem());
			}


			// Determine if there are any BitChannels
			bool bitChannels					= (BitChannels != null && BitChannels.Count > 0);

			// The template only gets a bit channel section when bit channels exist, so an empty
			// BitChannels section is not written.
			GatewayFile.CreateGatewayTemplate(gwFile, bitChannels);
			gwFile.InsertRange(gwFile.Count - 1, FindAll(item => item is StatementItem && item.ToString().StartsWith("CANGWBAUD")));	// Keep the gateway baud rate

			// Sorting is done in place on this file's own lists. Write therefore also reorders the
			// data held in memory.
			GatewayFile.RecursiveSort(CanMessages);
			// Bit masks are ordered by relative start bit. That differs from the absolute StartBit
			// order that CompareItem uses.
			if (BitChannels != null) GatewayFile.RecursiveSort(BitChannels, new Comparison<BaseItem>(GatewayFile.BitCompareItem));
			BuildSections(CanMessages, gwFile, bitChannels);
			return gwFile.Write(writer, noComments);
		}

		private string GetFirstChannelName(SectionList items)
		{
			string name						= string.Empty;
			foreach (BaseItem bItem in items) {
				// Stops at the first item that is either a channel or has children. It does not
				// search later items when that branch holds no channel.
				if (bItem is CanChannelItem)
				{
					name					= bItem.Name;
					break;
				}
				if (bItem.Items != null)
				{
					name					= GetFirstChannelName(bItem.Items);
					break;
				}
			}
			return name;
		}

		private string FindMessageComment(string chName)
		{
			string comment						= string.Empty;
			// Search for the first channel
			for (int i = 0; i < Channels.Count; i++) {
				if (Channels[i] is CommentItem) comment	= Channels[i].CommentText;
				// Keeps the last comment that appears before the named channel. If the channel is
				// not found, this is the last comment in the whole section.
				if (Channels[i] is ChannelItem && Channels[i].Name.Equals(chName)) break;	// Use last comment entry
			}
			return comment;
		}

		private void MergeComments()
		{

			// Update the comments for the messages. Move comments from the appropriate share (Channel, Scaling etc)
			// to the message comments. This is simply for display purposes and are removed when Written/Saved
			if (Channels == null || CanMessages == null || Channels.Count == 0 || CanMessages.Count == 0) return;	// Nothing to share or update


			int i;

			for (i = 0; i < CanMessages.Count; i++) {		// All messages
				if (CanMessages[i] is CanMessageItem) {
					CanMessages[i].CommentText			= StripCANID(CanMessages[i].CommentText, CanMessages[i] as CanMessageItem);
					string chName						= GetFirstChannelName(CanMessages[i].Items);
					if (!string.IsNullOrEmpty(chName)) {
						string cText					= FindMessageComment(chName);
						if (!string.IsNullOrEmpty(cText)) {
							CanMessages[i].CommentText	= StripCANID(cText, CanMessages[i] as CanMessageItem);
						}
					}
				}
			}
		}

		private string StripCANID(string comment, CanMessageItem msgItem)
		{
			string hexID;

			if (msgItem.Extended)
				hexID					= string.Format("{0:X8}", msgItem.ID);
			else
				hexID					= string.Format("{0:X3}", msgItem.ID);

			return comment.Replace("(" + hexID + " H)", "").Replace("(" + hexID + "H)", "").Replace("(" + hexID + " h)", "").Replace("(" + hexID + "h)", "")
				.Replace( hexID + " H", "").Replace( hexID + " h", "").Replace( hexID + "H", "").Replace( hexID + "h", "")
				.Replace("0x" + hexID, "").Replace(hexID, "").Trim();
		}

		/// <summary>
		/// Set the default byte format based on the first CAN channel's format.
		/// </summary>
		private bool SetDefaultByteFormat(SectionList items)
		{
			foreach (BaseItem bItem in items) {
				if (bItem is CanChannelItem) {
					CanChannelItem ch	            = bItem as CanChannelItem;
					this.DefaultFormat	            = ch.Format;
					return true;
				}
				// Recurses into child lists and stops at the first channel found there.
				if (bItem.Items != null && this.SetDefaultByteFormat(bItem.Items)) return true;
			}
			return false;
		}

		public override bool Read(StreamReader reader)
		{
			if (!base.Read(reader))
				return false;											// Not a valid file. Possibly a warninig.

			if (Channels == null || Scalings == null || Inputs == null || CanMessages == null) {
				// The template is added to the lists that were already read, and the method
				// reports failure.
				CreateGatewayTemplate(this, true);						// Soft reset. Create template failed but new template is a warning to user
				return false;
			}

			// Comments must be merged before RemoveBlanks, because RemoveBlanks deletes the
			// comment items that MergeComments reads from.
			MergeComments();												// Clean up for display. Comments are meaningless in this file type.
			GatewayFile.RemoveBlanks(CanMessages);

			// Order the can messages
			GatewayFile.RecursiveSort(CanMessages);
			if (BitChannels != null) {
				GatewayFile.RemoveBlanks(BitChannels);											// Clean up for display
				GatewayFile.RecursiveSort(BitChannels);
			}

			AddUniqueID(CanMessages, 0);									// Add new unique ID to CAN Channels and bit channels (IDs from 1, unique across the messages)
			// Extended becomes true when any message read from the file is extended.
			Extended					= false;							// Check if the preexisting data fields use extended. If not, all new messages are set to Extended by default

			this.SetDefaultByteFormat(this.CanMessages);

			foreach (BaseItem bItem in CanMessages) {
				if (bItem is CanMessageItem && (bItem as CanMessageItem).Extended) {
					Extended			= true;
					break;
				}
			}
			return true;
		}

		private static int BitCompareItem(BaseItem x, BaseItem y)
		{
			if (x is BitMaskItem && y is BitMaskItem) {
				BitMaskItem xItem		= x as BitMaskItem;
				BitMaskItem yItem		= y as BitMaskItem;
				if (xItem.RelStartBit > yItem.RelStartBit)	return 1;
				if (xItem.RelStartBit < yItem.RelStartBit)	return -1;
			}
			return 0;
		}

		private static int CompareItem(BaseItem x, BaseItem y)
		{
			if (x is CanMessageItem && y is CanMessageItem) {
				CanMessageItem xItem			= x as CanMessageItem;
				CanMessageItem yItem			= y as CanMessageItem;
				if (xItem.ID > yItem.ID) {
					return 1;
				}
				if (xItem.ID < yItem.ID) {
					return -1;
				}
			}

			if (x is CanChannelItem && y is CanChannelItem) {
				CanChannelItem xItem			= x as CanChannelItem;
				CanChannelItem yItem			= y as CanChannelItem;
				if (xItem.StartBit > yItem.StartBit) {
					return 1;
				}
				if (xItem.StartBit < yItem.StartBit) {
					return -1;
				}

			}

			if (x is BitMaskItem && y is BitMaskItem) {
				BitMaskItem xItem				= x as BitMaskItem;
				BitMaskItem yItem				= y as BitMaskItem;
				if (xItem.StartBit > yItem.StartBit) {
					return 1;
				}
				if (xItem.StartBit < yItem.StartBit) {
					return -1;
				}

			}

			if (x is CanMultiplexItem && y is CanMultiplexItem) {		// Even if the signals refer to different channels, datasheets have messages in mode order
				CanMultiplexItem xItem			= x as CanMultiplexItem;
				CanMultiplexItem yItem			= y as CanMultiplexItem;
				if (xItem.ModeSignal > yItem.ModeSignal) {
					return 1;
				}
				if (xItem.ModeSignal < yItem.ModeSignal) {
					return -1;
				}
			}

			// Channels sort before multiplex items. Pairs of other types compare as equal and keep
			// no guaranteed order, because List.Sort is not stable.
			if (x is CanMultiplexItem && y is CanChannelItem) {			// Output multiplex items at the end, standards thereafter
				return 1;
			}

			if (x is CanChannelItem && y is CanMultiplexItem) {			// Output multiplex items at the end, standards thereafter
				return -1;
			}

			return 0;
		}

		private CanMultiplexItem muxFirst	= null;

		private void ValidateItems(SectionList items)
		{
			foreach (BaseItem bItem in items) {
				if (bItem is CanChannelItem) {															// If CAN Channel
					CanChannelItem chItem 	= bItem as CanChannelItem;
					// The channel is excluded by name, so it is not tested against its own bits.
					// Any other bit set in both maps reports an overlap. Example: a map of 0x00FF
					// and a channel map of 0x0180 share 0x0080, so the error is added.
					if ((GetMessageDataAllocation(bItem.Parent, bItem.Name, false) & chItem.DataBitMap) > 0)
						bItem.Errors.Add("Channel overlaps another in the CAN data.");			// Channels must not overlap.

					if (Channels == null || Channels[bItem.Name] == null)
						bItem.Errors.Add("No CHANNEL statement exists.");							// Must have associated statements

					if (Inputs == null || Inputs[bItem.Name] == null)
						bItem.Errors.Add("No INPUT statement exists.");

					if (Scalings == null || GetScaling(bItem.Name) == null)
						bItem.Errors.Add("No SCALING statement exists.");

					if (chItem.BitCount > 16)
						bItem.Errors.Add("Channel exceeds 16 bits.");								// Only 16 bits allowed.
				}
				if (bItem is CanMultiplexItem) {														// If CAN multiplex signals
					CanMultiplexItem muxItem = bItem as CanMultiplexItem;
					// The first multiplex found in a message sets the reference values. Validate
					// resets muxFirst for each message, so every later multiplex in that message
					// is checked against this one.
					if (muxFirst == null)
						muxFirst		= muxItem;
					else {
						// Modes is the capacity of the first multiplex. A ModeSignal equal to
						// Modes is already out of range, because modes count from zero.
						if (muxItem.ModeSignal >= muxFirst.Modes)
							bItem.Errors.Add(string.Format("Mode {0} exceeds multiplex control capacity.", muxItem.ModeSignal));

						if (muxItem.ModeMask != muxFirst.ModeMask)
							bItem.Errors.Add("Multiplex mode mask differs.");

						if (muxItem.ByteOffset != muxFirst.ByteOffset)
							bItem.Errors.Add("Multiplex byte offset differs.");
					}
				}
				if (bItem.Items != null) {
					this.ValidateItems(bItem.Items);
				}
			}
		}

		private static void GetDataBitMap(SectionList items, ref ulong bmap, bool recursive, string exclude)
		{
			ICanBusData chItem;

			foreach (BaseItem bItem in items) {
				// If exclude defined, if a channel, check for match. 
				if (!string.IsNullOrEmpty(exclude) && bItem is CanChannelItem && bItem.Name.Equals(exclude)) {
					continue;
				}
				if (bItem is ICanBusData) {
					chItem				= bItem as ICanBusData;
					bmap				= bmap | chItem.DataBitMap;
				}
				if (recursive && bItem.Items != null)
					GetDataBitMap(bItem.Items, ref bmap, recursive, exclude);
			}
		}

		/// <summary>
		/// Recursive get the max unique ID.
		/// </summary>
		private int GetNextUniqueID(SectionList items, ref int nextID)
		{
			IChannelItem chItem				= null;
			foreach (BaseItem bItem in items) {
				if (bItem is IChannelItem) {
					chItem					= bItem as IChannelItem;
					if (chItem.UniqueID > nextID)
						nextID				= chItem.UniqueID;

					if (bItem is CanChannelItem && this.IsBitChannel(bItem.Name)) {
						BitChannelItem bcItem = this.GetBitChannel(bItem.Name);
						this.GetNextUniqueID(bcItem.Items, ref nextID);
					}
				}
				if (bItem.Items != null) this.GetNextUniqueID(bItem.Items, ref nextID);	// IDs are unique across the messages
			}
			return (++nextID);
		}

		/// <summary>
		/// Add the provided CAN channel to the parent item, sort the parent's items and
		/// give the channel the next available unique ID.
		/// </summary>
		public void AddChannel(BaseItem parent, CanChannelItem chItem)
		{
			int ID							= 0;
			// The ID is taken before the channel is added, so the new channel's own UniqueID
			// cannot raise the result.
			ID								= GetNextUniqueID(CanMessages, ref ID);

			// Add the channel to the parent
			parent.Items.Add(chItem);
			chItem.Parent					= parent;

			// Sort all items
			GatewayFile.RecursiveSort(parent.Items);

			// Set the unique ID at the END.
			chItem.UniqueID					= ID;
		}

		/// <summary>
		/// Add the provided the bitchannel (bitmask channel) to the pased CAN Channel. A number of support stuff is 
		/// done including adding a new CAN channel and adding the bitmask channel and BitMaskItem input stream
		/// </summary>
		public void AddBitChannel(BitChannelItem bcItem, BitMaskItem bmItem, BaseItem parent)
		{
			int ID							= 0;
			// The ID is taken from all CAN messages, not from bcItem's masks. That search still
			// reaches existing masks through GetBitChannel for any parent channel that is already
			// a bit channel.
			ID								= GetNextUniqueID(CanMessages, ref ID);		// Clone next available ID. Note that BitMaskItem is PART of the bitchannel (not independant)

			// Add bitchannel to the bitchannel section and add unique id. (bit channel is existing, new bit channel or clone
			bcItem.Items.Add(bmItem);
			bmItem.Parent					= bcItem;

			// Sort all items
			GatewayFile.RecursiveSort(parent.Items);
			GatewayFile.RecursiveSort(bcItem.Items);

			// Set the unique ID at the END.
			bmItem.UniqueID					= ID;

			// If the BitChannel was new, now add it to the Derived channel bitmask input channel.
			if (!this.IsBitChannel(bcItem.Name)) {

				// Check to see if the bit channel section exists. Create if it doesn't
				if (BitChannels == null) this.InsertSection(new SectionItem(SectionItem.SectionType.BitChannels), SectionItem.SectionType.Unknown, SectionItem.SectionType.Channels);

				BitChannels.Add(bcItem);
			}
		}

		public int Validate()
		{
			CanMessageItem msgItem			= null;
			int errCount					= 0;							// Collect all errors and return errors. Classes raise errors at various levels.

			if (this.CanMessages == null || this.CanMessages.Count == 0) {
				// Must have a can message defined
				return errCount;
			}

			// Errors are cleared first, so the count covers only this validation run.
			ClearErrors(this.CanMessages);

			// Go through each message
			foreach (BaseItem bItem in this.CanMessages) {
				if (bItem is CanMessageItem) {
					msgItem					= bItem as CanMessageItem;
					// Check for duplicate definition
					if (this.MessageCount(msgItem.ID) > 1) {
						msgItem.Errors.Add("Duplicate message CAN ID exists.");
					}

					// Message must have some content
					if (msgItem.Items.Count == 0) {
						msgItem.Errors.Add("Message has no channels defined.");
					} else {
						// Go through each message's channels
						muxFirst		= null;
						ValidateItems(msgItem.Items);
					}
				}
			}

			// Gather all the errors
			GetErrorCount(this.CanMessages, ref errCount);

			return errCount;
		}

		/// <summary>
		/// Recursively get all error counts
		/// </summary>
		public void GetErrorCount(SectionList items, ref int count)
		{
			foreach (BaseItem bItem in items) {
				count						= count + bItem.Errors.Count;
				if (bItem.Items != null)
					GetErrorCount(bItem.Items, ref count);
			}
		}

		/// <summary>
		/// Clear all errors for all sub-items. There is room for optimisation here. Not all items require error checking.
		/// </summary>
		public void ClearErrors(SectionList items)
		{
			foreach (BaseItem bItem in items) {
				bItem.Errors.Clear();
				if (bItem.Items != null) {
					this.ClearErrors(bItem.Items);
				}
			}
		}

		public string[] GetHeader()
		{
			StringCollection hdr			= new StringCollection();
			foreach (BaseItem item in this) {
				if (item is CommentItem)			hdr.Add((item as CommentItem).CommentText);
				else if (item is StatementItem)		break;
			}

			string[] hStr					= new string[hdr.Count];
			hdr.CopyTo(hStr, 0);
			return hStr;
		}

		public void SetHeader(string[] hdr)
		{
			// Removes the old header, which is everything before the first statement. The file
			// must contain a StatementItem, otherwise this ends with an index error once the list
			// is empty.
			while (!(this[0] is StatementItem)) {
				this.RemoveAt(0);
			}
			// Inserting at 0 in reverse order keeps the header lines in their given order.
			for (int i = hdr.Length - 1; i >= 0; i--) {
				this.Insert(0, new CommentItem("\\ " + hdr[i]));
			}
		}

		public bool IsChannelBitmask(CanChannelItem ccItem)
		{
			ScalingItem scItem				= null;
			scItem							= this.GetScaling(ccItem.Name);
			return (scItem != null && scItem.Units.QuantityType == QuantityType.Bitmask);
		}
	}

	public static class ScalingAttribute
	{
		private static string _symbol		= @"\ #ATTR#";

		public static bool IsAttribute(string s)
		{
			return s.Trim().StartsWith(_symbol);
		}

		public static void Decode(ScalingItem scaling)
		{
			scaling.UseAttributes			= false;
			if (!(ScalingAttribute.IsAttribute(scaling.Comment))) return;

            // The attribute comment has fields separated by '#': complex flag, input sign type,
            // gradient and intercept. Empty fields are dropped, so field positions shift when one
            // is empty.
            string[] fields                 = scaling.Comment.Replace(ScalingAttribute._symbol, "").Split(new char[] { '#' }, System.StringSplitOptions.RemoveEmptyEntries);
            int complexFlag                 = 0;
            if (fields.Length > 0 && Int32.TryParse(fields[0], out complexFlag)) {
                scaling.Complex             = (complexFlag != 0);
            }

            int iSign                       = 0;
            // Only sign types 0 to 2 are accepted. Any other value keeps the current
            // InputSignType.
            if (fields.Length > 1 && Int32.TryParse(fields[1], out iSign) && iSign >= 0 && iSign <= 2) {
                scaling.InputSignType       = (ScalingItem.SignType)iSign;
            }

            double gradient                 = 0;
            double intercept                = 0;
            // Gradient and intercept are read only for non-complex scalings, and only when both
            // fields parse.
            if (!scaling.Complex && fields.Length > 3 && Double.TryParse(fields[2], out gradient) && Double.TryParse(fields[3], out intercept)) {
                scaling.Gradient            = gradient;
                scaling.Intercept           = intercept;
            }

			scaling.UseAttributes			= true;
		}

		public static void Encode(ScalingItem scaling)
		{
			if (!scaling.UseAttributes) return;
			// This writes the same field layout that Decode reads. Gradient and intercept use the
			// current culture, while Decode parses them with the current culture too.
			scaling.Comment					= string.Format("{0}{1}#{2}#", ScalingAttribute._symbol, scaling.Complex ? 1 : 0, (int)scaling.InputSignType);
			if (!scaling.Complex)
				scaling.Comment				+= string.Format("{0}#{1}#", scaling.Gradient, scaling.Intercept);
		}
	}


	/// <summary>
	/// Structures used to hold Calibration value information
	/// </summary>
	[System.Serializable]
	public struct CalibValue
	{
		public int		Value;
		public string	Variable;

		public bool IsVariable()
		{
			return !string.IsNullOrEmpty(Variable);
		}

		public bool Parse(string s)
		{
			int value						= 0;
			// Text that is not an invariant-culture integer is stored as a variable name, and
			// Value keeps its previous value.
			if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) {
				Variable					= s;
				return false;
			}
			Value							= value;
			return true;
		}

		public override string ToString()
		{
			if (!this.IsVariable())
				return this.Value.ToString(CultureInfo.InvariantCulture);
			else
				return this.Variable;
		}
	}

	/// <summary>
	/// X-Y Pair structure.
	/// </summary>
	[System.Serializable]
	public struct CalibPoint
	{
		public CalibValue In;
		public CalibValue Out;

		public CalibPoint(CalibPoint src)
		{
			this.In							= src.In;
			this.Out						= src.Out;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0} {1}", this.In, this.Out);
		}
	}

}
