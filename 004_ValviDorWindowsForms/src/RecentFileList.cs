using System;
using System.Collections;

namespace ValviDor.Windows.Forms
{
    /// <summary>
    /// Generic list of recent files.
    /// </summary>
    internal sealed class RecentFileList
    {
        public const int MAX_LIST_SIZE = 4;

        private ArrayList _list = new ArrayList();

        private int _maxSize = MAX_LIST_SIZE;

        /// <summary>
        /// Gets or sets the maximum size of the list size.
        /// </summary>
        public int MaxSize
        {
            get
            {
                return _maxSize;
            }
            set
            {
                _maxSize = value;
            }
        }

        public string this[int i] { get { return (string)_list[i]; } }

        /// <summary>
        /// Appends the specified string to the list if the size of the list
        /// is below the configured maximum list size.
        /// </summary>
        public bool AppendFile(string value)
        {
            // While loading, a full list ignores every later value, so the first MaxSize entries
            // enumerated win.
            if (_list.Count >= _maxSize)
            {
                return false;
            }
            // A match is case-insensitive, so paths differing only in case count as the same file.
            RemoveDuplicate(value);

            // Limit Size Again in case _maxSize value was lowered during
            // deserialization after having been serialized.
            if (_list.Count < _maxSize)
            {
                _list.Add(value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Inserts the specified string at the first position of the list
        /// and deletes duplicate occurences and items which go beyond the 
        /// maximum list size for a total count of maxSize items.
        /// </summary>
        public void AddMostRecent(string value)
        {
            // Removing first and inserting at 0 moves an existing entry to the top instead of
            // listing it twice.
            RemoveDuplicate(value);
            _list.Insert(0, value);
            LimitSize();
        }

        /// <summary>
        /// Clears the list.
        /// </summary>
        public void Clear()
        {
            _list.Clear();
        }

        /// <summary>
        /// Gets the number of items in the list.
        /// </summary>
        public int Count { get { return _list.Count; } }

        #region Helper methods

        private void RemoveDuplicate(string value)
        {
            // Iterating backwards keeps the remaining indexes valid while items are removed.
            for (int i = _list.Count - 1; i >= 0; i--)
            {
                if (((string)_list[i]).Equals(value, StringComparison.InvariantCultureIgnoreCase))
                {
                    _list.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Trims from the end, dropping the oldest entries; with MaxSize 0 or less the list ends up
        /// empty.
        /// </summary>
        private void LimitSize()
        {
            while (_list.Count > _maxSize)
            {
                _list.RemoveAt(_list.Count - 1);
            }
        }

        #endregion
    }
}
