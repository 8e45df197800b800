/*
 * Models the statements of a line-based text configuration as typed items, including CAN messages,
 * multiplexers, CAN channels and bit masks. Each item class tests whether a line is its statement
 * by keyword prefix with IsStatement. Parse then reads the fields from the tokens the base Parse
 * leaves, and ToString writes the line back. Where a class has several keywords, _keywordIndex
 * picks the one written. Container items own a SectionList whose Parent is the item itself, so
 * children added through it point back at their container. The DataBitMap properties turn each
 * item's bit position into a 64-bit mask over the CAN data.
 */
namespace ValviDor.Framework.DataPro {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Xml.Serialization;
	using System.Windows.Forms;

	/// <summary>
	/// Channel statement with three keyword forms chosen by _keywordIndex.
	/// </summary>
	[Serializable]
	public class ChannelItem : BaseItem {
		#region Fields
		/// <summary>
		/// A keyword's position in this array is the value stored in _keywordIndex, so reordering
		/// changes which keyword existing items write.
		/// </summary>
		private static string[] _keywords = new string[] {"CHANNEL", "DCHANNEL", "XCHANNEL"};
		#endregion

		#region Properties
		public ushort ChannelNumber { get; set; }
		#endregion

		#region Constructors
		public ChannelItem() : base() {
			_keywordIndex = 0;
		}

		/// <summary>
		/// Leaves _keywordIndex at whatever the base constructor sets.
		/// </summary>
		public ChannelItem(ushort number) {
			ChannelNumber = number;
		}

		/// <summary>
		/// A width of 4 selects DCHANNEL, 8 selects XCHANNEL, and any other width falls back to
		/// CHANNEL.
		/// </summary>
		public ChannelItem(string name, byte width) {
			Name = name;
			switch(width) {
				case 4: _keywordIndex = 1; break;
				case 8: _keywordIndex = 2; break;
				default: _keywordIndex = 0; break;
			}
		}

		public ChannelItem(ChannelItem src) {
			Copy(src);
		}
		#endregion

		#region Methods
		/// <summary>
		/// The base fields are always copied; the channel fields are copied only when src is a
		/// ChannelItem, so copying from another item type leaves them unchanged.
		/// </summary>
		public override void Copy(BaseItem src) {
			base.Copy(src);
			if(src is ChannelItem) {
				ChannelItem other = src as ChannelItem;
				this._keywordIndex = other._keywordIndex;
				this.ChannelNumber = other.ChannelNumber;
			}
		}

		/// <summary>
		/// Matches by case-sensitive prefix on the left-trimmed line, while IsKeyword compares
		/// whole tokens ignoring case. A line such as "CHANNELX" passes here but fails IsKeyword.
		/// </summary>
		public static bool IsStatement(string s) {
			for(int i = 0; i < _keywords.Length; i++) {
				if(s.TrimStart().StartsWith(_keywords[i])) return true;
			}
			return false;
		}

		protected override int IsKeyword(string s) {
			for(int i = 0; i < _keywords.Length; i++) {
				if(_keywords[i].Equals(s, StringComparison.InvariantCultureIgnoreCase)) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// A negative index yields an empty string instead of a keyword.
		/// </summary>
		protected override string Keyword() {
			if((_keywordIndex < 0) || (_keywordIndex > _keywords.Length)) {
				return string.Empty;
			}
			return _keywords[_keywordIndex];
		}
		#endregion
	}

	[Serializable]
	public class SetItem : BaseItem {
		#region Fields
		private static string _keyword = "SET";
		#endregion

		#region Properties
		public int Value { get; set; }
		#endregion

		#region Methods
		public static bool IsStatement(string s) {
			return(s.TrimStart().StartsWith(_keyword));
		}

		protected override string Keyword() {
			return _keyword;
		}

		protected override int IsKeyword(string s) {
			if(!_keyword.Equals(s, StringComparison.InvariantCultureIgnoreCase)) return -1;
			return(0);
		}

		/// <summary>
		/// Fails when the base parse fails, when the third token is missing, or when that token is
		/// not an invariant-culture integer. In those cases Value keeps its previous value.
		/// </summary>
		public override bool Parse(string s) {
			int value = 0;
			if(!base.Parse(s)) return false;
			if((tokens.Length < 3) || (!int.TryParse(tokens[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out value))) return false;
			Value = value;
			return true;
		}

		/// <summary>
		/// Trim removes the trailing space left by an empty Comment. For example, Name "X" and
		/// Value 5 give "SET X 5".
		/// </summary>
		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture,
				"{0} {1} {2} {3}", Keyword(), Name, Value, Comment).Trim();
		}
		#endregion
	}

	[Serializable]
	public class InputItem : BaseItem {
		#region Fields
		/// <summary>
		/// Index of "CAN_INPUT" in _keywords; both must change together.
		/// </summary>
		private static int CAN_INPUT = 11;
		private static string[] _keywords = new string[] { "ST600-HI", "VOLTS", "25VOLTS", "OHMS", "HOHMS", "LOHMS", "HFREQ", "PERIOD", "COUNTER", "CLOCK", "GPS", "CAN_INPUT", "INTERNAL" };
		public static string[] _peaks = new string[] { "NONE", "HIGH", "LOW", "BOTH", "HIGH_NOGATE", "LOW_NOGATE" };
		#endregion

		#region Constructor
		public InputItem() : base() {
			Peak = _peaks[0]; // NONE
		}

		public InputItem(BaseItem src) : base() {
			Copy(src);
		}
		#endregion

		#region Methods
		public override void Copy(BaseItem src) {
			base.Copy(src);
			if(src is InputItem) {
				InputItem other = src as InputItem;
				this.Peak = other.Peak;
				this.Input = other.Input;
			}
		}

		private bool IsPeak(string s) {
			for(int i = 0; i < _peaks.Length; i++) {
				if(_peaks[i].Equals(s)) return true;
			}
			return false;
		}

		/// <summary>
		/// Setting false does nothing, so an input cannot be switched back from CAN_INPUT through
		/// this property.
		/// </summary>
		public bool CanInput {
			get { return (_keywordIndex == CAN_INPUT); }
			set { if(value) _keywordIndex = CAN_INPUT; }
		}
		#endregion

		#region Properties
		public string Peak { get; set; }

		/// <summary>
		/// The input token of typed inputs; none for CAN_INPUT and INTERNAL.
		/// </summary>
		public string Input { get; set; }
		#endregion

		#region Methods
		public static bool IsStatement(string s) {
			for(int i = 0; i < _keywords.Length; i++) {
				if(s.TrimStart().StartsWith(_keywords[i])) return true;
			}
			return false;
		}

		protected override int IsKeyword(string s) {
			for(int i = 0; i < _keywords.Length; i++) {
				if(_keywords[i].Equals(s, StringComparison.InvariantCultureIgnoreCase)) {
					return i;
				}
			}
			return -1;
		}

		protected override string Keyword() {
			if((_keywordIndex < 0) || (_keywordIndex > _keywords.Length)) {
				return string.Empty;
			}
			return _keywords[_keywordIndex];
		}

		public override bool Parse(string s) {
			if(!base.Parse(s)) return false;
			// INTERNAL lines need only the keyword and the name; the peak is at index 2 for
			// CAN_INPUT and at index 3 otherwise.
			if(tokens.Length < (tokens[0] == "INTERNAL" ? 2 : tokens[0] == "CAN_INPUT" ? 3 : 4)) return false;
			// Only typed inputs assign Input here; CAN_INPUT and INTERNAL lines leave it as it
			// was.
			if(tokens[0] == "CAN_INPUT") Peak = tokens[2]; // don't care
			else if(tokens[0] == "INTERNAL") Peak = "NONE"; // don't care
			else { Input = tokens[2]; Peak = tokens[3]; }
			return true;
		}

		/// <summary>
		/// Input follows the name only when it is set. For example, "VOLTS RPM A1 HIGH"
		/// round-trips, while a CAN input writes only its name and peak.
		/// </summary>
		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture,
				"{0} {1} {2} {3}", Keyword(), string.IsNullOrEmpty(Input) ? Name : Name + " " + Input, Peak, Comment).Trim();
		}
		#endregion
	}

	[Serializable]
	public class ViewItem : BaseItem {
		#region Fields
		private static string _keyword = "VIEW";
		#endregion

		#region Properties
		public string ScalingName { get; set; }

		public string Picture { get; set; }
		#endregion

		#region Methods
		public static bool IsStatement(string s) {
			return(s.TrimStart().StartsWith(_keyword));
		}

		protected override int IsKeyword(string s) {
			if(!_keyword.Equals(s, StringComparison.InvariantCultureIgnoreCase)) return -1;
			return(0);
		}

		protected override string Keyword() {
			return _keyword;
		}

		/// <summary>
		/// The scaling name and picture are the third and fourth tokens; a line with fewer tokens
		/// fails.
		/// </summary>
		public override bool Parse(string s) {
			if(!base.Parse(s)) return false;
			if(tokens.Length < 4) return false;
			ScalingName = tokens[2];
			Picture = tokens[3];
			return true;
		}

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture,
				"{0} {1} {2} {3} {4}", Keyword(), Name, ScalingName, Picture, Comment).Trim();
		}
		#endregion
	}

	[Serializable]
	public class RecordItem : BaseItem {
		#region Fields
		private static string _keyword = "RECORD";
		#endregion

		#region Properties
		public ushort Interval { get; set; }
		#endregion

		#region Methods
		public static bool IsStatement(string s) {
			return(s.TrimStart().StartsWith(_keyword));
		}

		protected override int IsKeyword(string s) {
			if(!_keyword.Equals(s, StringComparison.InvariantCultureIgnoreCase)) return -1;
			return(0);
		}

		protected override string Keyword() {
			return _keyword;
		}

		/// <summary>
		/// ushort.TryParse rejects negative values and values above 65535, and the parse then
		/// fails.
		/// </summary>
		public override bool Parse(string s) {
			ushort interval = 0;
			if(!base.Parse(s)) return false;
			if((tokens.Length < 3) || (!ushort.TryParse(tokens[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out interval))) return false;
			Interval = interval;
			return true;
		}

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture,
				"{0} {1} {2} {3}", Keyword(), Name, Interval, Comment).Trim();
		}
		#endregion
	}

	/// <summary>
	/// Container statement whose own list is parented to itself, so children added through Items
	/// get this item as Parent. Parsing is left to the base class.
	/// </summary>
	[Serializable]
	public class BitChannelItem : BaseItem {
		#region Fields
		private static string _keyword = "BIT_CH";
		#endregion

		#region Constructors
		public BitChannelItem() : base() {
			Items = new SectionList();
			Items.Parent = this;
		}

		public BitChannelItem(BaseItem src) : this() {
			Copy(src);
		}
		#endregion

		#region Methods
		protected override int IsKeyword(string s) {
			if(!_keyword.Equals(s, StringComparison.InvariantCultureIgnoreCase)) return -1;
			return(0);
		}

		protected override string Keyword() {
			return _keyword;
		}

		public static bool IsStatement(string s) {
			return(s.TrimStart().StartsWith(_keyword));
		}
		#endregion
	}

	[Serializable]
	public class BitMaskItem : BaseItem, ICanBusData, IChannelItem {
		#region Fields
		private static string _keyword = "BIT_MASK";
		#endregion

		#region Delegates
		/// <summary>
		/// Converts between the mask's relative bit offset and an absolute bit. With relative false
		/// it returns the absolute start bit; with relative true it maps the given absolute bit to
		/// an offset.
		/// </summary>
		public delegate byte StartBitDelegate(BitMaskItem bmItem, bool relative, byte startBit);
		#endregion

		#region Fields
		private StartBitDelegate StartBitMethod;
		#endregion

		#region Constructor
		/// <summary>
		/// The delegate is required for StartBit and DataBitMap. Copy does not transfer it, so each
		/// mask keeps the one given to its own constructor.
		/// </summary>
		public BitMaskItem(StartBitDelegate method) : base() {
			StartBitMethod = method;
			RelStartBit = 0;
			BitCount = 1;
		}

		public BitMaskItem(BaseItem src, StartBitDelegate method) : this(method) {
			Copy(src);
		}
		#endregion

		#region Methods
		public override void Copy(BaseItem src) {
			base.Copy(src);
			if(src is BitMaskItem) {
				BitMaskItem other = src as BitMaskItem;
				this.RelStartBit = other.RelStartBit;
				this.BitCount = other.BitCount;
			}
		}

		protected override int IsKeyword(string s) {
			if(!_keyword.Equals(s, StringComparison.InvariantCultureIgnoreCase)) return -1;
			return(0);
		}

		protected override string Keyword() {
			return _keyword;
		}

		public static bool IsStatement(string s) {
			return(s.TrimStart().StartsWith(_keyword));
		}
		#endregion

		#region Properties
		public byte RelStartBit { get; set; }

		/// <summary>
		/// Only RelStartBit is stored. The absolute start is recomputed through the delegate on
		/// every read, so it follows changes in whatever the delegate consults.
		/// </summary>
		public byte StartBit {
			get { return(StartBitMethod(this, false, 0)); }
			set { RelStartBit = StartBitMethod(this, true, value); }
		}

		public byte BitCount { get; set; }

		public int UniqueID { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// Both numbers are hexadecimal. For example, "BIT_MASK name 0A 03" gives RelStartBit 10
		/// and BitCount 3. A failure on the fourth token leaves RelStartBit already updated.
		/// </summary>
		public override bool Parse(string s) {
			byte b = 0;
			if(!base.Parse(s)) return false;
			if(tokens.Length < 4) return false;
			if(!byte.TryParse(tokens[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b)) return false;
			RelStartBit = b;
			if(!byte.TryParse(tokens[3], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b)) return false;
			BitCount = b;
			return true;
		}

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture,
				"{0} {1} {2:X2} {3:X2} {4}", Keyword(), Name, RelStartBit, BitCount, Comment).Trim();
		}

		public ulong DataBitMap {
			get {
				// Every absolute bit whose offset in the CAN channel, counted in that channel's own
				// byte order, lies inside the mask. Example: Intel, BitCount 3, StartBit 5 gives 0xE0.
				ulong map = 0;
				// The byte cast wraps offsets below RelStartBit to large values, so only offsets
				// from RelStartBit to RelStartBit+BitCount-1 pass the test.
				for(int bit = 0; bit < 64; bit++)
					if((byte)(StartBitMethod(this, true, (byte)bit) - RelStartBit) < BitCount) map |= 1ul << bit;
				return map;
			}
		}
		#endregion
	}

	/// <summary>
	/// CAN message whose children are multiplexers and channels. CAN_MSGXTD marks an extended
	/// identifier.
	/// </summary>
	[Serializable]
	public class CanMessageItem : BaseItem {
		#region Fields
		private static int CAN_MSGXTD = 1;
		private static string[] _keywords = new string[] { "CAN_MSG", "CAN_MSGXTD" };
		#endregion

		#region Constructors
		public CanMessageItem()
			: base() {
			Items = new SectionList();
			Items.Parent = this;
			Extended = false;
		}

		public CanMessageItem(CanMessageItem src) {
			Copy(src);
		}
		#endregion

		#region Methods
		public override void Copy(BaseItem src) {
			base.Copy(src);
			if(src is CanMessageItem) {
				CanMessageItem other = src as CanMessageItem;
				this.ID = other.ID;
				this.Extended = other.Extended;
			}
		}
		#endregion

		#region Properties
		public uint ID { get; set; }

		public bool Extended { get; set; }
		#endregion

		#region Methods
		public bool MultiplexDefined {
			get {
				return(Items.Find(
					delegate(BaseItem item) {
						return(item is CanMultiplexItem);
					}) != null);
			}
		}

		public void DeleteMultiplexer() {
			Items.RemoveAll(
				delegate(BaseItem item) {
					return(item is CanMultiplexItem);
				});
		}

		public CanMultiplexItem FindMultiplex(byte modeSignal) {
			return((CanMultiplexItem)Items.Find(
				delegate(BaseItem item) {
					return(item is CanMultiplexItem && ((CanMultiplexItem)item).ModeSignal == modeSignal);
				}));
		}

		/// <summary>
		/// Compares the number of multiplexer children with the mode count of the first one. A mask
		/// with four mode bits needs 16 children, and a message with no multiplexer counts as full
		/// because 0 equals 0.
		/// </summary>
		public bool MultiplexFull() {
			return Items.FindAll(
				delegate(BaseItem item) {
					return(item is CanMultiplexItem);
				}).Count == this.MultiplexModes;
		}

		public ushort MultiplexModes {
			get {
				CanMultiplexItem muxItem = Items.Find(
					delegate(BaseItem item) {
						return(item is CanMultiplexItem);
					}) as CanMultiplexItem;
				if(muxItem != null) return muxItem.Modes;
				return 0;
			}
		}

		/// <summary>
		/// Returns null when the message has no multiplexer yet, because new modes are cloned from
		/// an existing one.
		/// </summary>
		public CanMultiplexItem FindOrCreateMultiplexMode(byte modeSignal) {
			CanMultiplexItem result = this.FindMultiplex(modeSignal);
			if(result == null) result = this.CreateMultiplexMode(modeSignal);
			return result;
		}

		/// <summary>
		/// The first multiplexer child is the template; the clone keeps its byte offset and mask
		/// and changes only ModeSignal.
		/// </summary>
		private CanMultiplexItem CreateMultiplexMode(byte modeSignal) {
			CanMultiplexItem def = Items.Find(
				delegate(BaseItem item) {
					return(item is CanMultiplexItem);
				}) as CanMultiplexItem;
			CanMultiplexItem result = null;
			if(def != null) {
				result = new CanMultiplexItem(def);
				result.ModeSignal = modeSignal;
				result.Parent = this;
				this.Items.Add(result);
			}
			return result;
		}

		public static bool IsStatement(string s) {
			for(int i = 0; i < _keywords.Length; i++) {
				if(s.TrimStart().StartsWith(_keywords[i])) return true;
			}
			return false;
		}

		protected override int IsKeyword(string s) {
			for(int i = 0; i < _keywords.Length; i++) {
				if(_keywords[i].Equals(s, StringComparison.InvariantCultureIgnoreCase)) {
					return i;
				}
			}
			return -1;
		}

		protected override string Keyword() {
			if((_keywordIndex < 0) || (_keywordIndex > _keywords.Length)) {
				return string.Empty;
			}
			return _keywords[_keywordIndex];
		}

		/// <summary>
		/// The second token is the hexadecimal identifier, not a name. For extended messages,
		/// commas are stripped first, so "CAN_MSGXTD 1234ABCD," parses to 0x1234ABCD.
		/// </summary>
		public override bool Parse(string s) {
			string idText;
			uint id = 0;
			if(!base.Parse(s)) return false;
			if(tokens.Length < 2) return false;
			Extended = (_keywordIndex == CAN_MSGXTD);
			idText = tokens[1];
			if(Extended) {
				idText = idText.Replace(",", "");
				Extended = true;
			}
			if(!uint.TryParse(idText, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out id)) return false;
			ID = id;
			return true;
		}

		/// <summary>
		/// Extended identifiers are written with a trailing comma, which Parse strips again.
		/// Standard ones are padded to three hex digits, for example "CAN_MSG 123".
		/// </summary>
		public override string ToString() {
			string result = "";
			if(Extended) result = string.Format(CultureInfo.InvariantCulture,
				   "{0} {1:X8}, {2}", _keywords[CAN_MSGXTD], ID, Comment);
			else result = string.Format(CultureInfo.InvariantCulture,
				   "{0} {1:X3} {2}", _keywords[0], ID, Comment);
			return result.Trim();
		}

		public override string DisplayName {
			get {
				if(Extended) return string.Format("0x{0:X8} {1}", ID, this.CommentText);
				else return string.Format("0x{0:X3} {1}", ID, this.CommentText);
			}
		}

		public string IDString {
			get {
				if(Extended) return string.Format("0x{0:X8}", ID);
				else return string.Format("0x{0:X3}", ID);
			}
		}

		/// <summary>
		/// Same digits as IDString but with an H suffix instead of a 0x prefix, for example "123H".
		/// </summary>
		public string IDString2 {
			get {
				if(Extended) return string.Format("{0:X8}H", ID);
				else return string.Format("{0:X3}H", ID);
			}
		}
		#endregion
	}

	/// <summary>
	/// Multiplexer inside a CAN message. Cleared bits of ModeMask within the data byte at
	/// ByteOffset form the mode field, and ModeSignal is the mode value this branch stands for.
	/// </summary>
	[Serializable]
	public class CanMultiplexItem : BaseItem, ICanBusData {
		#region Fields
		private static string _keyword = "CAN_MUXAT";
		#endregion

		#region Constructors
		public CanMultiplexItem()
			: base() {
			Items = new SectionList();
			Items.Parent = this;
		}

		public CanMultiplexItem(BaseItem src) : this() {
			Copy(src);
		}
		#endregion

		#region Methods
		public override void Copy(BaseItem src) {
			base.Copy(src);
			if(src is CanMultiplexItem) {
				CanMultiplexItem other = src as CanMultiplexItem;
				this.ModeSignal = other.ModeSignal;
				this.ByteOffset = other.ByteOffset;
				this.ModeMask = other.ModeMask;
			}
		}
		#endregion

		#region Properties
		public byte ModeSignal { get; set; }

		public byte ByteOffset { get; set; }

		public byte ModeMask { get; set; }

		/// <summary>
		/// Each setter rebuilds the mask from the other property's current value. Starting from an
		/// empty field, set BitCount before StartBit, otherwise the bit position within the byte is
		/// lost.
		/// </summary>
		public byte StartBit {
			get {
				byte start = 0, bits = 0;
				GetStartCount(out start, out bits);
				return start;
			}
			set {
				SetStartCount(value, BitCount);
			}
		}

		public byte BitCount {
			get {
				byte start = 0, bits = 0;
				GetStartCount(out start, out bits);
				return bits;
			}
			set {
				SetStartCount(StartBit, value);
			}
		}

		/// <summary>
		/// Two to the power of the field width, so a 4-bit field gives 16 modes.
		/// </summary>
		public ushort Modes {
			get {
				return Convert.ToUInt16(Math.Pow(2, BitCount));
			}
		}

		/// <summary>
		/// Places the inverted mask at its byte in the frame. For example, ModeMask 0xC3 at
		/// ByteOffset 2 gives 0x3C0000.
		/// </summary>
		public ulong DataBitMap {
			get {
				return Convert.ToUInt64((byte)~ModeMask) << (ByteOffset * 8);
			}
		}
		#endregion

		#region Methods
		private static bool TestBit(byte data, byte index) {
			byte bit = Convert.ToByte(Math.Pow(2, index));
			return((data & bit) == bit);
		}

		/// <summary>
		/// The start is the lowest cleared bit, and the count is every cleared bit whether
		/// contiguous or not. ModeMask 0xC3 at ByteOffset 2 gives start 18 and count 4.
		/// Convert.ToByte throws an OverflowException from ByteOffset 32 upward.
		/// </summary>
		private void GetStartCount(out byte startBit, out byte bitCount) {
			bitCount = 0;
			startBit = Convert.ToByte(ByteOffset * 8);
			bool first = false;
			for(byte i = 0; i < 8; i++) {
				if(TestBit((byte)~ModeMask, i)) {
					bitCount += 1;
					if(!first) {
						startBit += i;
						first = true;
					}
				}
			}
		}

		/// <summary>
		/// Start 18 and count 4 give ByteOffset 2 and ModeMask ~(0x0F &lt;&lt; 2) &amp; 0xFF =
		/// 0xC3. Bits shifted past bit 7 are dropped, so a field cannot cross into the next byte.
		/// </summary>
		private void SetStartCount(byte startBit, byte bitCount) {
			ByteOffset = Convert.ToByte(startBit / 8);
			ModeMask = Convert.ToByte(~((Convert.ToInt32(Math.Pow(2, bitCount)) - 1) << (startBit % 8)) & 0xFF);
		}

		public static bool IsStatement(string s) {
			return(s.TrimStart().StartsWith(_keyword));
		}

		protected override int IsKeyword(string s) {
			if(!_keyword.Equals(s, StringComparison.InvariantCultureIgnoreCase)) return -1;
			return(0);
		}

		protected override string Keyword() {
			return _keyword;
		}

		/// <summary>
		/// Three hexadecimal tokens follow the keyword: ModeSignal, ByteOffset and ModeMask. The
		/// statement carries no name token.
		/// </summary>
		public override bool Parse(string s) {
			byte b = 0;
			if(!base.Parse(s)) return false;
			if(tokens.Length < 4) return false;
			if(!byte.TryParse(tokens[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b)) return false;
			ModeSignal = b;
			if(!byte.TryParse(tokens[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b)) return false;
			ByteOffset = b;
			if(!byte.TryParse(tokens[3], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b)) return false;
			ModeMask = b;
			return true;
		}

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture,
				"{0} {1:X2} {2:X2} {3:X2} {4}", Keyword(), ModeSignal, ByteOffset, ModeMask, Comment).Trim();
		}

		public override string DisplayName {
			get {
				return string.Format("0x{0:X2} {1}", this.ModeSignal, this.CommentText);
			}
		}
		#endregion
	}

	/// <summary>
	/// Signal placed at StartBit with BitCount bits in Intel or Motorola byte order. It records
	/// whether it sits under a multiplexer.
	/// </summary>
	[Serializable]
	public class CanChannelItem : BaseItem, ICanBusData, IChannelItem {
		private bool _multiFormat;

		#region Fields
		private static string _keyword = "CAN_CH";
		#endregion

		#region Constructors
		public CanChannelItem() : base() {
			StartBit = 0;
			BitCount = 1;
			Format = ByteFormat.Intel;
			MultiFormat = false;
		}

		public CanChannelItem(BaseItem src) : this() {
			Copy(src);
		}
		#endregion

		#region Methods
		public override void Copy(BaseItem src) {
			base.Copy(src);
			if(src is CanChannelItem) {
				CanChannelItem other = src as CanChannelItem;
				this.StartBit = other.StartBit;
				this.BitCount = other.BitCount;
				this.Format = other.Format;
				this.MultiFormat = other.MultiFormat;
				this.ModeSignal = other.ModeSignal;
				this.Multiplexed = other.Multiplexed;
			}
		}
		#endregion

		#region Properties
		public byte StartBit { get; set; }

		public byte BitCount { get; set; }

		public ByteFormat Format { get; set; }

		/// <summary>
		/// Reads true for every Motorola channel even if the flag is false, so ToString always
		/// writes the format digit for them.
		/// </summary>
		public bool MultiFormat {
			get { return _multiFormat || Format == ByteFormat.Motorola; }
			set { _multiFormat = value; }
		}

		public bool Multiplexed { get; set; }

		public byte ModeSignal { get; set; }

		/// <summary>
		/// Assigning a parent also sets Multiplexed and copies the multiplexer's ModeSignal. A
		/// non-multiplexer parent clears Multiplexed but leaves ModeSignal unchanged.
		/// </summary>
		public override BaseItem Parent {
			get { return base.Parent; }
			set {
				base.Parent = value;
				this.Multiplexed = value is CanMultiplexItem;
				if(this.Multiplexed) {
					CanMultiplexItem mux = value as CanMultiplexItem;
					this.ModeSignal = mux.ModeSignal;
				}
			}
		}

		public int UniqueID { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// Mirrors a bit inside its byte while keeping the byte. For example, bit 10 (byte 1, bit
		/// 2) becomes 13, and 0 becomes 7.
		/// </summary>
		public static byte Reflect(byte x) {
			return (byte)(((x / 8) * 8) + 7 - (x % 8));
		}

		public ulong DataBitMap {
			get {
				return CanChannelItem.ConvertToUInt64(StartBit, BitCount, Format == ByteFormat.Motorola);
			}
		}

		/// <summary>
		/// The Motorola form fills from the start bit up to bit 7 of its byte, then continues at
		/// bit 0 of the next lower byte. Start 12 with 6 bits takes bits 12-15 and 0-1, giving
		/// 0xF003.
		/// </summary>
		public static ulong ConvertToUInt64(byte startBit, byte bitCount, bool backwards) {
			ulong result = 0;
			if(backwards) {
				bool started = false;
				int count = 0;
				int startByte = startBit / 8;
				int startBitInByte = startBit % 8;
				// When byte 0 runs out before bitCount bits are placed, the loop ends and control
				// falls through to the Intel formula below.
				for(int byteIndex = startByte; byteIndex >= 0; byteIndex--) {
					for(int bitIndex = 0; bitIndex < 8; bitIndex++) {
						if((byteIndex == startByte) && (bitIndex == startBitInByte)) started = true;
						if(started) {
							result |= Convert.ToUInt64(Math.Pow(2.0, bitIndex)) << (byteIndex * 8);
							count += 1;
							if(count == bitCount) return result;
						}
					}
				}
			}
			// Intel form: a contiguous run shifted up to the start. For example, start 5 with 3
			// bits gives 7 << 5 = 0xE0.
			return (Convert.ToUInt64(Math.Pow(2, bitCount) - 1) << startBit);
		}

		public static bool IsStatement(string s) {
			return(s.TrimStart().StartsWith(_keyword));
		}

		protected override int IsKeyword(string s) {
			if(!_keyword.Equals(s, StringComparison.InvariantCultureIgnoreCase)) return -1;
			return(0);
		}

		protected override string Keyword() {
			return _keyword;
		}

		/// <summary>
		/// Start and count are hexadecimal. An optional fifth digit, 0 or 1, is cast to ByteFormat
		/// and marks the item as MultiFormat so the digit is written back. Without it, the format
		/// resets to Intel.
		/// </summary>
		public override bool Parse(string s) {
			byte b = 0;
			if(!base.Parse(s)) return false;
			if(tokens.Length < 4) return false;
			if(!byte.TryParse(tokens[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b)) return false;
			StartBit = b;
			if(!byte.TryParse(tokens[3], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b)) return false;
			BitCount = b;
			if(tokens.Length <= 4) {
				Format = ByteFormat.Intel;
				MultiFormat = false;
			} else {
				if(!byte.TryParse(tokens[4], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b)) return false;
				if(b < 0 || b > 1) return false;
				Format = (ByteFormat)b;
				MultiFormat = true;
			}
			return true;
		}

		/// <summary>
		/// Writes the format digit only for MultiFormat channels, for example "CAN_CH RPM 0C 06 1".
		/// Other channels write the four-field form.
		/// </summary>
		public override string ToString() {
			string result;
			if(MultiFormat)
				result = string.Format(CultureInfo.InvariantCulture,
					"{0} {1} {2:X2} {3:X2} {4:X1} {5}", Keyword(), Name, StartBit, BitCount, (byte)Format, Comment);
			else
				result = string.Format(CultureInfo.InvariantCulture,
					"{0} {1} {2:X2} {3:X2} {4}", Keyword(), Name, StartBit, BitCount, Comment);
			return result.Trim();
		}
		#endregion
	}

	/// <summary>
	/// Child list of a container item. Parent names the owning item and is handed to children on
	/// Add.
	/// </summary>
	[Serializable]
	public class SectionList : List<BaseItem> {
		#region Properties
		public BaseItem Parent { get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// Add hides List.Add rather than overriding it, so Parent is set only when the call goes
		/// through a SectionList-typed reference.
		/// </summary>
		new public void Add(BaseItem item) {
			base.Add(item);
			item.Parent = this.Parent;
		}

		/// <summary>
		/// Returns the first item whose non-empty name matches ignoring case, or null when none
		/// does.
		/// </summary>
		public BaseItem this[string Name] {
			get {
				return Find(delegate(BaseItem item) {
					return (!string.IsNullOrEmpty(item.Name) && item.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase));
				});
			}
		}

		/// <summary>
		/// Places newItem before or after the first item whose ToString text equals Text exactly.
		/// When no item matches, it appends through Add, which also sets Parent.
		/// </summary>
		public void Insert(String Text, BaseItem newItem, bool after) {
			BaseItem item = Find(delegate(BaseItem item1) {
				return (!string.IsNullOrEmpty(item1.ToString()) && Text.Equals(item1.ToString()));
			});
			if(item != null)
				base.Insert(IndexOf(item) + (after ? 1 : 0), newItem);
			else
				this.Add(newItem);
		}
		#endregion

		#region Properties
		public bool Hexadecimal { get; set; }
		#endregion
	}
}
