// Stand-in for Syroot.Windows.IO (Windows known folders; not served). It holds only what the
// program calls: the Downloads folder's path. On Windows it asks the shell
// (SHGetKnownFolderPath with FOLDERID_Downloads); elsewhere it takes the XDG download folder
// (XDG_DOWNLOAD_DIR, else "Downloads" in the home folder).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Syroot.Windows.IO
{
    public static class KnownFolders
    {
        public static KnownFolder Downloads
        {
            get { return new KnownFolder(new Guid("374DE290-123F-4565-9164-39C4925E467B"), "XDG_DOWNLOAD_DIR", "Downloads"); }
        }
    }

    public class KnownFolder
    {
        private readonly Guid id;
        private readonly string variable;
        private readonly string homeFolderName;

        internal KnownFolder(Guid id, string variable, string homeFolderName)
        {
            this.id = id;
            this.variable = variable;
            this.homeFolderName = homeFolderName;
        }

        public string Path
        {
            get
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    IntPtr path;
                    int result = SHGetKnownFolderPath(id, 0, IntPtr.Zero, out path);
                    if (result != 0)
                    {
                        throw new ExternalException("The known folder could not be found.", result);
                    }
                    try
                    {
                        return Marshal.PtrToStringUni(path);
                    }
                    finally
                    {
                        Marshal.FreeCoTaskMem(path);
                    }
                }
                string folder = Environment.GetEnvironmentVariable(variable);
                if (string.IsNullOrEmpty(folder))
                {
                    folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), homeFolderName);
                }
                return folder;
            }
        }

        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);
    }
}
