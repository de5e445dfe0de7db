namespace FRInterop {
    /// <summary>
    /// Overloads without currentUser pass true. A non-negative HRESULT counts as success.
    /// </summary>
    public static class RegSvrExWrapper {
        public static bool DllRegisterServerEx(string path, bool currentUser) {
            int hr = COMRegSvrEx.RegisterCOMDll(path, false, currentUser);
            return hr >= 0 ? true : false;
        }

        public static bool DllRegisterServerEx(string path) {
            int hr = COMRegSvrEx.RegisterCOMDll(path, false, true);
            return hr >= 0 ? true : false;
        }

        public static bool DllUnRegisterServerEx(string path, bool currentUser) {
            int hr = COMRegSvrEx.RegisterCOMDll(path, true, currentUser);
            return hr >= 0 ? true : false;
        }

        public static bool DllUnRegisterServerEx(string path) {
            int hr = COMRegSvrEx.RegisterCOMDll(path, true, true);
            return hr >= 0 ? true : false;
        }
    }
}
