/*
 * Loads a DLL, looks up its self-registration export and calls it through a managed delegate. With
 * currentUser set, the call runs while HKEY_CLASSES_ROOT in this process is overridden to the
 * user's Software\Classes key, and the override is removed and the key closed before the library
 * is freed. Every exit goes through nested finally blocks, so the module is freed even when the
 * entry is missing or the key cannot be opened.
 */
namespace FRInterop {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Registers or unregisters a COM DLL by calling its own DllRegisterServer or
    /// DllUnregisterServer. For the current user, HKEY_CLASSES_ROOT is redirected to
    /// HKEY_CURRENT_USER\Software\Classes during the call, so no administrator rights are needed.
    /// </summary>
    internal static class COMRegSvrEx {
        /// <summary>
        /// new IntPtr(int) sign-extends on 64-bit, giving 0xFFFFFFFF80000000, which matches how
        /// Windows defines the predefined key handles.
        /// </summary>
        private static readonly IntPtr HKEY_CLASSES_ROOT = new IntPtr(unchecked((int)0x80000000));
        private static readonly IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((int)0x80000001));
        private const int KEY_ALL_ACCESS = 0xF003F;
        private const int E_FAIL = unchecked((int)0x80004005);

        private delegate int DllEntryPoint();

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr LoadLibrary(string lpLibFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        private static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, int ulOptions, int samDesired, out IntPtr phkResult);

        [DllImport("advapi32.dll")]
        private static extern int RegOverridePredefKey(IntPtr hKey, IntPtr hNewHKey);

        [DllImport("advapi32.dll")]
        private static extern int RegCloseKey(IntPtr hKey);

        /// <summary>
        /// Returns the entry's HRESULT, or E_FAIL when the DLL or the entry cannot be loaded.
        /// </summary>
        public static int RegisterCOMDll(string path, bool unregister, bool currentUser) {
            IntPtr module = LoadLibrary(path);
            if (IntPtr.Zero == module)
                return E_FAIL;
            try {
                IntPtr entry = GetProcAddress(module, unregister ? "DllUnregisterServer" : "DllRegisterServer");
                if (IntPtr.Zero == entry)
                    return E_FAIL;
                // The exports take no arguments and return an HRESULT, which is the shape of
                // DllEntryPoint.
                DllEntryPoint call = (DllEntryPoint)Marshal.GetDelegateForFunctionPointer(entry, typeof(DllEntryPoint));
                if (!currentUser)
                    return call();

                IntPtr classes;
                int error = RegOpenKeyEx(HKEY_CURRENT_USER, @"Software\Classes", 0, KEY_ALL_ACCESS, out classes);
                // A Win32 error becomes a failure HRESULT in the Win32 facility, for example
                // access denied (5) gives 0x80070005.
                if (0 != error)
                    return unchecked((int)0x80070000) | error;
                try {
                    RegOverridePredefKey(HKEY_CLASSES_ROOT, classes);
                    return call();
                } finally {
                    // A zero handle restores the default mapping of HKEY_CLASSES_ROOT for the
                    // process. It runs before RegCloseKey so the override never points at a closed
                    // key.
                    RegOverridePredefKey(HKEY_CLASSES_ROOT, IntPtr.Zero);
                    RegCloseKey(classes);
                }
            } finally {
                FreeLibrary(module);
            }
        }
    }
}
