/*
 * Loads a native library once, at construction, and resolves its exports by name on demand. The
 * library is released on Dispose. The platform check runs once per process and picks either the
 * Windows calls or the libdl calls for every step. Function delegates must be fetched while the
 * instance is alive, and they must not be called after Dispose, since the library may then be
 * unloaded.
 */
using System;
using System.Runtime.InteropServices;

namespace MidaRo.VehicleInterfaceWrappers.J2534
{
    /// <summary>
    /// A native library loaded by path, handing out its exported functions as delegates: through
    /// LoadLibrary/GetProcAddress on Windows and dlopen/dlsym elsewhere.
    /// </summary>
    public sealed class UnmanagedLibrary : IDisposable
    {
        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
        private IntPtr handle;

        public UnmanagedLibrary(string fileName)
        {
            // A zero handle means the load failed. The error is read at once so that no later call
            // replaces it.
            handle = IsWindows ? LoadLibrary(fileName) : dlopen(fileName, RTLD_NOW);
            if (handle == IntPtr.Zero)
            {
                string reason = IsWindows ? "error " + Marshal.GetLastWin32Error() : Marshal.PtrToStringAnsi(dlerror());
                throw new DllNotFoundException("Could not load '" + fileName + "': " + reason);
            }
        }

        /// <summary>
        /// Null when the library exports no function of that name.
        /// </summary>
        public T GetUnmanagedFunction<T>(string functionName) where T : class
        {
            IntPtr function = IsWindows ? GetProcAddress(handle, functionName) : dlsym(handle, functionName);
            if (function == IntPtr.Zero)
                return null;
            return Marshal.GetDelegateForFunctionPointer(function, typeof(T)) as T;
        }

        public void Dispose()
        {
            // Zeroing the handle makes any second Dispose call do nothing.
            if (handle != IntPtr.Zero)
            {
                if (IsWindows)
                    FreeLibrary(handle);
                else
                    dlclose(handle);
                handle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// RTLD_NOW makes dlopen resolve every symbol at load time, so an unresolved symbol fails
        /// the constructor rather than a later call.
        /// </summary>
        private const int RTLD_NOW = 2;

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string fileName);

        /// <summary>
        /// Export names are looked up as ANSI strings exactly as given, with no A or W suffix
        /// added.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);

        [DllImport("kernel32")]
        private static extern bool FreeLibrary(IntPtr module);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        [DllImport("libdl.so.2")]
        private static extern int dlclose(IntPtr handle);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlerror();
    }
}
