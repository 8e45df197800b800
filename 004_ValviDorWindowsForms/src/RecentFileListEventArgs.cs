using System;

namespace ValviDor.Windows.Forms
{
    /// <summary>
    /// Provides the event arguments raised by the RecentFileListMenuItem.RecentFileListClick event.
    /// </summary>
    public class RecentFileListEventArgs : EventArgs
    {
        private string fileName;

        /// <summary>
        /// FileName is the full stored path, not the shortened text shown in the menu.
        /// </summary>
        public RecentFileListEventArgs(string FileName)
        {
            fileName = FileName;
        }

        public string FileName
        {
            get { return fileName; }
        }
    }
}
