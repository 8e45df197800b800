using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.ComponentModel;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace ValviDor.Windows.Forms
{
    /// <summary>
    /// Provides a MenuStrip item that preserves a recent 
    /// file list across program instances.
    /// </summary>
    [ToolboxBitmap(typeof(ToolStripMenuItem))]
    public class RecentFileListMenuItem : ToolStripMenuItem
    {
        private const string REG_SUB_KEY = "Recent File List";
        private const int MAX_PATH_LENGTH = 60;

        private RecentFileList fileList = new RecentFileList();
        private int maxPathLength = MAX_PATH_LENGTH;
        private const string MRU_PREFIX = "__RecentFileMenuItem";
        // The menu item whose DropDownOpening builds the list
        private ToolStripMenuItem ownerMenuItem;

        /// <summary>
        /// Occurs when the recent file item is clicked.
        /// </summary>
        [Category("Action"), Description("Occurs when the recent file item is clicked.")]
        public event EventHandler<RecentFileListEventArgs> RecentFileListClick;

        public RecentFileListMenuItem()
        {
            Text = REG_SUB_KEY;
            LoadRecentFileList();
        }

        /// <summary>
        /// Gets or sets the maximum size of the recent file list.
        /// </summary>
        [DefaultValue(RecentFileList.MAX_LIST_SIZE)]
        [Category("Behavior"), Description("Gets or sets the maximum size of the recent file list.")]
        public int MaxListSize
        {
            get
            {
                return fileList.MaxSize;
            }
            set
            {
                fileList.MaxSize = value;
                LoadRecentFileList();
            }
        }

        [DefaultValue(MAX_PATH_LENGTH)]
        [Category("Behavior"), Description("Gets or sets the maximum path length of an recent file menu item.")]
        public int MaxPathLength
        {
            get
            {
                return maxPathLength;
            }
            set
            {
                maxPathLength = value;
            }
        }

        /// <summary>
        /// Gets the text of the item; hidden from the property browser.
        /// </summary>
        [Browsable(false)]
        public override string Text
        {
            get
            {
                return base.Text;
            }
        }

        /// <summary>
        /// Adds the specified file to the recent file list.
        /// </summary>
        /// <param name="fileName"></param>
        public void AddRecentFile(string fileName)
        {
            fileList.AddMostRecent(fileName);
            SaveRecentFileList();
        }

        #region Helper methods

        private void LoadRecentFileList()
        {
            // CreateSubKey ensures the key exists so a first run reads an empty list instead of
            // failing.
            RegistryKey key = Application.UserAppDataRegistry.CreateSubKey(REG_SUB_KEY);
            fileList.Clear();
            foreach (string valName in key.GetValueNames().OrderBy(GetFileIndex))
            {
                // Only string values with a number in their name are loaded, in the order of that
                // number.
                if (!String.IsNullOrEmpty(valName) && key.GetValueKind(valName) == RegistryValueKind.String
                    && GetFileIndex(valName) > -1)
                {
                    fileList.AppendFile((string)key.GetValue(valName));
                }
            }
            key.Close();
        }

        private void SaveRecentFileList()
        {
            // Deleting the whole subkey drops stale FileN values left over when the list shrinks.
            Application.UserAppDataRegistry.DeleteSubKeyTree(REG_SUB_KEY);
            RegistryKey key = Application.UserAppDataRegistry.CreateSubKey(REG_SUB_KEY);
            for (int i = 0; i < fileList.Count; i++)
            {
                // Names are 1-based: File1 is the most recent entry.
                key.SetValue(
                    String.Format("File{0}", i + 1),
                    fileList[i],
                    RegistryValueKind.String
                    );
            }
            key.Close();
        }

        private string GetRecentFileItemText(int index)
        {
            string fullPath = fileList[index];
            string shortPath = fullPath;
            // With a 60 limit and root "C:\" the prefix "C:\...\" uses 7, leaving 53 characters
            // for the tail of the path.
            if (fullPath.Length > maxPathLength)
            {
                string root = String.Format(@"{0}...\", Path.GetPathRoot(fullPath));
                int dist = maxPathLength - root.Length; // remaining length for file path
                if (Path.GetFileName(fullPath).Length > dist)
                {
                    // A file name too long for the remaining space is shown alone after the prefix
                    // and may still exceed the limit.
                    shortPath = Path.GetFileName(fullPath);
                }
                else
                {
                    shortPath = fullPath.Substring(fullPath.Length - dist);
                    // Remove partial directory name
                    int pos = shortPath.IndexOf(Path.DirectorySeparatorChar);
                    if (pos > -1)
                    {
                        // Dropping up to the first separator avoids showing a directory name cut
                        // in the middle.
                        shortPath = shortPath.Substring(pos + 1);
                    }
                }
                shortPath = root + shortPath; // compose shortened path
            }
            // The ampersand makes the 1-based index the item's access key.
            return string.Format("&{0} {1}", index + 1, shortPath);
        }

        // Implements the creation logic of a recent file list
        private void CreateRecentFileList(ToolStripMenuItem parent)
        {
            ClearRecentFileList(parent);
            // The item itself is visible only in the designer; at run time the generated entries
            // take its place.
            this.Visible = DesignMode;
            ToolStripItem mruItem = null;
            int pos = parent.DropDownItems.IndexOf(this);
            // A separator right after this item is hidden when the list is empty so no dangling
            // line appears.
            if (pos + 1 < parent.DropDownItems.Count
                && parent.DropDownItems[pos + 1] is ToolStripSeparator)
            {
                parent.DropDownItems[pos + 1].Visible = fileList.Count > 0;
            }
            for (int i = 0; i < fileList.Count; i++)
            {
                mruItem = new ToolStripMenuItem(GetRecentFileItemText(i));
                // The index encoded in Name lets the click handler find the path again through
                // GetFileIndex.
                mruItem.Name = MRU_PREFIX + i;
                // Each insert at pos pushes this item down, so the entries appear in list order
                // just above it.
                parent.DropDownItems.Insert(pos++, mruItem);
                mruItem.Click += new EventHandler(openRecentFile_Click);
            }
        }

        private int GetFileIndex(string valName)
        {
            // Only the first run of digits counts, so "File12" gives 12 and names with no digits
            // are rejected.
            Match m = Regex.Match(valName, @"\d+");
            int i;
            if (!m.Success || !Int32.TryParse(m.Value, out i))
            {
                return -1;
            }
            return i;
        }

        // Raises the RecentFileListClick based on the Name of the 
        // sender ToolStripItem with arguments containing path
        private void openRecentFile_Click(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem)
            {
                ToolStripMenuItem item = sender as ToolStripMenuItem;
                int i = GetFileIndex(item.Name);
                // The bounds check covers a list cleared or shortened after the menu was built.
                if (i > -1 && i < fileList.Count && RecentFileListClick != null)
                {
                    RecentFileListClick(this, 
                        new RecentFileListEventArgs(fileList[i]));
                }
            }
        }

        // Attachs a Opening eventhandler to the OwnerItem to support creation 
        // of the recent file list
        protected override void OnOwnerChanged(EventArgs e)
        {
            // The handler moves from the old parent to the new one. The parent is read through the
            // owning drop-down, because Mono raises this before OwnerItem is set.
            if (ownerMenuItem != null)
                ownerMenuItem.DropDownOpening -= new EventHandler(parent_DropDownOpening);
            ownerMenuItem = (Owner as ToolStripDropDown)?.OwnerItem as ToolStripMenuItem;
            if (!DesignMode && ownerMenuItem != null)
            {
                ownerMenuItem.DropDownOpening += 
                    new EventHandler(parent_DropDownOpening);
            }
            base.OnOwnerChanged(e);
        }

        // Implements support for lazy creation of recent file items to avoid
        // creation of hidden ToolStripItems
        private void parent_DropDownOpening(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem)
            {
                this.CreateRecentFileList((ToolStripMenuItem)sender);
            }
        }

        // Removes the recentfile ToolStripItem from the parents DropDownItems
        private void ClearRecentFileList(ToolStripMenuItem parent)
        {
            // Regrettably Microsoft has disallowed adding ToolStripItems to multiple
            // ToolStrips at the same time. 
            //
            // Therefore we have to add and remove all new items to the parent
            // items whenever opening the the parent's DropDowns instead of
            // doing it at the construction of this item.
            //
            // However.. we can at least name the relevant items to their order
            // number so that we can identify them later on.
            for (int i = 0; i < MaxListSize; i++)
            {
                parent.DropDownItems.RemoveByKey(MRU_PREFIX + i);
            }
        }

        #endregion
    }
}
