// Stand-in for Windows kernel32's library loading (LoadLibrary, GetProcAddress, FreeLibrary),
// which CSR.AILoader calls through DllImport("kernel32"). Plain replacement so the library runs
// here: the calls map to dlopen, dlsym and dlclose, with Windows' return values (NULL or 0 on
// failure). Mono looks an Ansi import up by its name, then with "A" appended, so both
// LoadLibrary and LoadLibraryA are exported.
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

void *LoadLibraryA(const char *file)
{
    if (file == NULL) return NULL;
    // Windows takes '\' as a separator too ("...\\CSR\\name.dll"); dlopen needs '/'.
    char *path = strdup(file);
    if (path == NULL) return NULL;
    for (char *p = path; *p; p++)
        if (*p == '\\') *p = '/';
    void *module = dlopen(path, RTLD_NOW | RTLD_LOCAL);
    free(path);
    return module;
}

void *LoadLibrary(const char *file)
{
    return LoadLibraryA(file);
}

void *GetProcAddress(void *module, const char *name)
{
    if (module == NULL || name == NULL) return NULL;
    return dlsym(module, name);
}

int FreeLibrary(void *module)
{
    if (module == NULL) return 0;
    return dlclose(module) == 0;
}
