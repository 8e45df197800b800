using System;
using System.Collections.Specialized;
using System.Globalization;

namespace ValviDor.Framework.DataPro
{
    #region Classes

    #region Base

    /// <summary>
    /// Base class for all DataPro definition Item objects.
    /// </summary>
    [Serializable]
    public abstract class BaseItem
    {
        /// <summary>
        /// Tokens from the last Parse; index 0 is the candidate keyword and index 1 the name.
        /// </summary>
        protected string[] tokens;
        protected int _keywordIndex;

        private string _comment;

        /// <summary>
        /// A global switch: when set, Comment on every item reads as empty, which also drops
        /// comments from ToString.
        /// </summary>
        public static bool FilterComments;

        /// <summary>
        /// For Sections - list of Items in the section
        /// </summary>
        public SectionList Items;

        /// <summary>
        /// For hierarchy to find above parents for relative refs
        /// </summary>
        public virtual BaseItem Parent { get; set; }

        public StringCollection Errors = new StringCollection();

        public BaseItem() { _comment = string.Empty; }
        /// <summary>
        /// Copy is virtual, so a derived override runs here before that derived constructor's body.
        /// </summary>
        public BaseItem(BaseItem src) : this() { Copy(src); }

        public virtual void Copy(BaseItem src)
        {
            Name = src.Name;
            Comment = src._comment;
            _keywordIndex = src._keywordIndex;
        }
        /// <summary>
        /// All classes must have a name. May have a comment.
        /// </summary>
        public string Name { get; set; }
        public string Comment
        {
            get { if (FilterComments) return string.Empty; else return _comment; }
            set { _comment = value; }
        }
        public string CommentText
        {
            // Returns the text after the backslash, trimmed; an empty comment makes Start return
            // -1 so the whole string comes back.
            get { return CommentItem.Text(_comment); }
            set
            {
                // Null or empty clears the comment, so clearing it does not leave a lone
                // backslash.
                if (string.IsNullOrEmpty(value))
                    _comment = string.Empty;
                else
                    _comment = CommentItem.MakeComment(value);
            }
        }

        /// <summary>
        /// Keywords that identify sections of the definition file
        /// </summary>
        protected virtual string Keyword() { return string.Empty; }
        /// <summary>
        /// Returns the index into the subclass's keyword table, or -1; the base class has none.
        /// </summary>
        protected virtual int IsKeyword(string s) { return -1; }

        /// <summary>
        /// Populate parsed objects to implement
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public virtual bool Parse(string s)
        {
            if (string.IsNullOrEmpty(s))
                return false;
            // Take off the comment first
            int start = CommentItem.Start(s);
            // Everything from the first backslash onward is the comment, so a backslash cannot
            // appear inside a name.
            if (start > -1)
            {
                Comment = s.Substring(start);
                // Remove it from the rest of the processing
                s = s.Substring(0, start);
            }
            s = s.Trim();
            // A comment-only line parses as success, with no tokens or name set.
            if (string.IsNullOrEmpty(s))
                return true;
            tokens = s.Split((string[])null, StringSplitOptions.RemoveEmptyEntries);
            // A line whose first token is no keyword keeps the whole trimmed line as Name, and
            // _keywordIndex becomes -1.
            if ((_keywordIndex = IsKeyword(tokens[0])) == -1)
            {
                Name = s;
                return true;
            }
            // Only the token after the keyword becomes the name; any later tokens are not kept in
            // Name.
            if (tokens.Length > 1)
                Name = tokens[1];
            return true;
        }

        public override string ToString()
        {
            // Trimmed so an item without a keyword or comment has no stray spaces.
            return string.Format(CultureInfo.InvariantCulture,
                "{0} {1} {2}", Keyword(), Name, Comment).Trim();
        }

        /// <summary>
        /// Formed list of error messages from parsing - newline join
        /// </summary>
        public string ErrorList
        {
            get
            {
                string list = string.Empty;
                foreach (string s in Errors)
                    list += s + "\n";
                return list;
            }
        }
        /// <summary>
        /// Is the item a Statement with a HEX keyword
        /// </summary>
        public bool IsHexStatement
        {
            // Keyword() is virtual, so the check reads the subclass's keyword table.
            get { return this is StatementItem && Keyword().Equals("HEX", StringComparison.InvariantCultureIgnoreCase); }
        }
        /// <summary>
        /// Is the item a Statement with a DONE keyword
        /// </summary>
        public bool IsDoneStatement
        {
            get { return this is StatementItem && Keyword().Equals("DONE", StringComparison.InvariantCultureIgnoreCase); }
        }

        public virtual string DisplayName
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0} {1}", Name, CommentText).Trim(); }
        }
    }

    #endregion // Base

    #region Item Types

    #region CommentItem

    /// <summary>
    /// Handles Comment Statements in DataPro - those starting with a backslash \
    /// </summary>
    [Serializable]
    public class CommentItem : BaseItem
    {
        public CommentItem() : base() { }
        public CommentItem(string comment) : this() { Comment = comment; }

        /// <summary>
        /// A backslash starts a comment both as a whole line and after other text on a line.
        /// </summary>
        private static string _symbol = @"\";

        public static bool IsStatement(string s)
        { return s.Trim().StartsWith(_symbol); }

        public static int Start(string s)
        { return s.IndexOf(_symbol); }
        public static string Text(string s)
        { return s.Substring(Start(s) + 1).Trim(); }
        public static string MakeComment(string s)
        { return string.Format(CultureInfo.InvariantCulture, "{0} {1}", _symbol, s.Trim()); }
    }

    #endregion
    #region StatementItem

    /// <summary>
    /// Handles the NEW_DEFINITION, DONE, HEX and DECIMAL statements.
    /// </summary>
    [Serializable]
    public class StatementItem : BaseItem
    {
        /// <summary>
        /// The index into this array is what is stored in _keywordIndex, so reordering entries
        /// changes the meaning of parsed items.
        /// </summary>
        private static string[] _keywords = new string[] {
            "NEW_DEFINITION", "DONE", "HEX", "DECIMAL", "CANGWBAUD" };
        public StatementItem() : base() { }
        /// <summary>
        /// A string that is no keyword leaves _keywordIndex at its default of 0, which is
        /// NEW_DEFINITION.
        /// </summary>
        public StatementItem(string s) : this()
        {
            int k = IsKeyword(s);
            if (k > -1)
                _keywordIndex = k;
        }

        protected override string Keyword()
        {
            // The upper check uses > rather than >=, so an index equal to the array length is not
            // caught here.
            if (_keywordIndex < 0 || _keywordIndex > _keywords.Length)
                return string.Empty;
            return _keywords[_keywordIndex];
        }
        protected override int IsKeyword(string s)
        {
            for (int i = 0; i < _keywords.Length; i++)
            {
                if (_keywords[i].Equals(s, StringComparison.InvariantCultureIgnoreCase))
                    return i;
            }
            return -1;
        }
    }

    #endregion
    #region BlankItem

    /// <summary>
    /// Handles blank lines
    /// </summary>
    [Serializable]
    public class BlankItem : BaseItem
    {
        /// <summary>
        /// Only null or empty lines count as blank; a line of spaces does not.
        /// </summary>
        public override bool Parse(string s)
        {
            return string.IsNullOrEmpty(s);
        }
        public static bool IsStatement(string s) { return string.IsNullOrEmpty(s); }
        public override string ToString()
        {
            return string.Empty;
        }
    }

    #endregion
    #region SectionItem

    /// <summary>
    /// Handles the main sections of the defintion file.
    /// </summary>
    [Serializable]
    public class SectionItem : BaseItem
    {
        /// <summary>
        /// Available sections of a definition file with correct text.
        /// The order here is the order they will be written to a file.
        /// </summary>
        private static SectionInfo[] _info = new SectionInfo[] {
            new SectionInfo("[CHANNELS]", SectionType.Channels),
            new SectionInfo("[SCALINGS]", SectionType.Scalings),
            new SectionInfo("[RECORDER]", SectionType.Recorder),
            new SectionInfo("[INPUTS]", SectionType.Inputs),
            new SectionInfo("[CAN_MSGS]", SectionType.CanMessages),
            new SectionInfo("[VIEWS]", SectionType.Views),
            new SectionInfo("[TESTS]", SectionType.Tests),
            new SectionInfo("[EVENTS]", SectionType.Events),
            new SectionInfo("[PROCESS]", SectionType.Process),
            new SectionInfo("[OUTPUTS]", SectionType.Outputs),
            new SectionInfo("[CALCS]", SectionType.Calcs),
            new SectionInfo("[MESSAGES]", SectionType.Messages),
            new SectionInfo("[BIT_CHANNELS]", SectionType.BitChannels),
            new SectionInfo("[TRANSMITTER]", SectionType.Transmitter),
            new SectionInfo("[SWITCHES]", SectionType.Switches),
            new SectionInfo("[SYS_EVENTS]", SectionType.SysEvents),
        };
        private struct SectionInfo
        {
            public string keyword; public SectionType type;
            public SectionInfo(string key, SectionType ty) { keyword = key; type = ty; }
        }
        public enum SectionType
        {
            Unknown, NoType = Unknown,
            Channels, Scalings, Recorder, Inputs, CanMessages, Views, Tests, Events,
            Process, Outputs, Calcs, Messages, BitChannels, Transmitter, Switches, SysEvents
        }

        /// <summary>
        /// Default constructor creates a list for the Section.
        /// </summary>
        public SectionItem() { Items = new SectionList(); Items.Parent = this; }
        /// <summary>
        /// A type missing from the table leaves _keywordIndex unchanged at 0, which is CHANNELS.
        /// </summary>
        public SectionItem(SectionType ty) : this() { SetSectionType(ty); }

        /// <summary>
        /// Point to the sections available in the available _info array.
        /// </summary>
        /// <param name="ty"></param>
        public void SetSectionType(SectionType ty)
        {
            for (int i = 0; i < _info.Length; ++i)
            {
                if (_info[i].type.Equals(ty))
                {
                    _keywordIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Helper for different Sections to get their enumerated type.
        /// </summary>
        /// <returns>TypeSection enumerated type of Section.</returns>
        public SectionType GetSectionType()
        {
            // Same > bound as Keyword, so an index equal to _info.Length is not caught here.
            if (_keywordIndex < 0 || _keywordIndex > _info.Length)
                return SectionType.Unknown;
            return _info[_keywordIndex].type;
        }
        public static SectionType GetSectionType(string s)
        {
            // Uses a prefix match that is case-sensitive, unlike IsKeyword, so "[channels]" gives
            // Unknown here but matches in Parse.
            string t = s.Trim();
            for (int i = 0; i < _info.Length; ++i)
            {
                if (t.StartsWith(_info[i].keyword))
                {
                    return _info[i].type;
                }
            }
            return SectionType.Unknown;
        }
        /// <summary>
        /// Keywords that identify sections of the definition file
        /// </summary>
        protected override string Keyword()
        {
            if (_keywordIndex < 0 || _keywordIndex > _info.Length)
                return string.Empty;
            return _info[_keywordIndex].keyword;
        }
        protected override int IsKeyword(string s)
        {
            for (int i = 0; i < _info.Length; ++i)
            {
                // An exact match is required here, so the bracketed token must stand alone on the
                // line.
                if (_info[i].keyword.Equals(s, StringComparison.InvariantCultureIgnoreCase))
                    return i;
            }
            return -1;
        }
    }

    #endregion

    #endregion // Item Types

    #endregion // Classes
}
