/* Stand-in for the Windows entries that FRInterop calls through P/Invoke (kernel32, advapi32,
 * ole32), for Mono on Linux: FRInterop.dll.config maps those DLLs to this library. Loading a
 * library and finding its entries is done for real with dlopen and dlsym; there is no registry
 * and no COM here, so the registry redirection and CoFreeUnusedLibraries do nothing. */
#include <dlfcn.h>

void *LoadLibrary(const char *path) { return dlopen(path, RTLD_NOW | RTLD_LOCAL); }

void *GetProcAddress(void *module, const char *name) { return dlsym(module, name); }

int FreeLibrary(void *module) { return dlclose(module) == 0; }

int RegOpenKeyEx(void *key, const char *subKey, int options, int access, void **result) {
    *result = key;
    return 0;
}

int RegOverridePredefKey(void *key, void *newKey) { return 0; }

int RegCloseKey(void *key) { return 0; }

void CoFreeUnusedLibraries(void) {}
