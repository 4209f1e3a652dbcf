// Stand-in for Windows kernel32's library loading (LoadLibrary, GetProcAddress, FreeLibrary),
// which CSR.AILoader calls through DllImport("kernel32"). Plain replacement so the library runs
// here: the calls map to dlopen, dlsym and dlclose, with Windows' return values (NULL or 0 on
// failure).
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

void *LoadLibrary(const char *file)
{
    // Windows takes '\' as a separator too ("...\\CSR\\name.dll"); dlopen needs '/'.
    char *path = strdup(file);
    for (char *p = path; *p; p++)
        if (*p == '\\') *p = '/';
    void *module = dlopen(path, RTLD_NOW | RTLD_LOCAL);
    free(path);
    return module;
}

void *GetProcAddress(void *module, const char *name)
{
    return dlsym(module, name);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
