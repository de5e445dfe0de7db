/*
 * Thin boolean overloads over COMRegSvrEx.RegisterCOMDll. The unregister methods pass true as its
 * second argument, and the overloads without currentUser pass true for it. Any non-negative result
 * counts as success.
 */
namespace FRInterop {
    public static class RegSvrExWrapper {
        public static bool DllRegisterServerEx(string path, bool currentUser) {
            return COMRegSvrEx.RegisterCOMDll(path, false, currentUser) >= 0;
        }

        public static bool DllRegisterServerEx(string path) {
            return COMRegSvrEx.RegisterCOMDll(path, false, true) >= 0;
        }

        public static bool DllUnRegisterServerEx(string path, bool currentUser) {
            return COMRegSvrEx.RegisterCOMDll(path, true, currentUser) >= 0;
        }

        public static bool DllUnRegisterServerEx(string path) {
            return COMRegSvrEx.RegisterCOMDll(path, true, true) >= 0;
        }
    }
}
