using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;

namespace ValviDor.Framework.DataPro
{
    public static class DataProFolders
    {
        #region Paths

        #region Declarations

        /// <summary>The root folder. @:\DataPro, for example.</summary>
        const ulong DPF_MASK_ROOT = 0x000000ff;
        /// <summary>Second level folder. @:\DataPro is the root and @:\DataPro\Views is the sub dir, for example.</summary>
        const ulong DPF_MASK_SUBDIR = 0x0000ff00;
        /// <summary>The directory portion of the path (root + sub dir).</summary>
        const ulong DPF_MASK_DIR = 0x0000ffff;
        /// <summary>The file portion of the path.</summary>
        const ulong DPF_MASK_FILE = 0xffff0000;

        /// <summary>Manufacturer Name, required by MCDL.</summary>
        const string Manufacturer = "Example Instruments";

        /// <summary>Flag to create the directories along the way.</summary>
        const ushort DPFF_CREATE = 1;
        /// <summary>Flag to leave off the trailing backslash.</summary>
        const ushort DPFF_NOBACKSLASH = 2;

        #endregion

        #region Functions

        /// <summary>
        /// These shlwapi functions edit the buffer in place and return a pointer into it, which
        /// is not to be freed.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr PathRemoveBackslash(StringBuilder lpszPath);

        [DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr PathAddBackslash(StringBuilder lpszPath);

        #endregion

        /// <summary>Internal helper function to get the current Directory (root + dir).</summary>
        /// <param name="folder">The folder to return.</param>
        /// <returns>The root + dir path.</returns>
        static ulong GetDir(DPFolder folder)
        {
            // The low 16 bits select root and subdirectory; the high 16 bits select a file.
            return (ulong)folder & DPF_MASK_DIR;
        }

        /// <summary>Returns the file portion of the path.</summary>
        /// <param name="folder">The folder to return.</param>
        /// <returns>The current file portion of the path.</returns>
        static ulong GetFile(DPFolder folder)
        {
            return (ulong)folder & DPF_MASK_FILE;
        }

        /// <summary>Get the folder indicated by a DPFolder type.</summary>
        /// <param name="folder">The folder to return.</param>
        /// <param name="path">The absolute path of the folder on return. Can pass in an empty string to default from the current directory structure.</param>
        /// <returns>true if successful. If the path is not found and the flags don't indicate to create the directories along the way, false will be returned.</returns>
        public static bool GetFolder(DPFolder folder, ref string path, ushort flags)
        {
            // AppData replaces any path passed in, rooting it under the roaming application-data
            // folder plus the manufacturer name.
            if ((folder & DPFolder.AppData) == DPFolder.AppData)
                path = Path.Combine(_AppData, Manufacturer);

            // Views is compared on the directory bits alone, so any file bits do not affect
            // choosing the Views subfolder.
            if (GetDir(folder) == (ulong)DPFolder.Views)
                path = Path.Combine(path, @"DataPro\Views");

            // The folder is created before the trailing separator is added, so CreateDirectory
            // receives the bare path.
            if (((flags & DPFF_CREATE) == DPFF_CREATE) && !Directory.Exists(path))
                Directory.CreateDirectory(path);

            if ((flags & DPFF_NOBACKSLASH) != DPFF_NOBACKSLASH)
                path += Path.DirectorySeparatorChar;

            // Zero file bits means a directory was asked for, so existence is checked as a
            // directory, otherwise as a file.
            if (GetFile(folder) == 0ul)
            {
                // MAX_PATH (260), the buffer size these shlwapi functions ask for.
                StringBuilder buffer = new StringBuilder(path, 260);
                if ((flags & DPFF_NOBACKSLASH) == DPFF_NOBACKSLASH)
                    PathRemoveBackslash(buffer);
                else
                    PathAddBackslash(buffer);
                path = buffer.ToString();
                return Directory.Exists(path);
            } 
            
            return File.Exists(path);
        }

        #endregion // Paths

        /// <summary>
        /// Read once in the static initializer, so changes to the user profile path while running
        /// are not seen.
        /// </summary>
        static string _AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    }
}
