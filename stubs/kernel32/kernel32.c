/* Stand-in for kernel32.dll's library loading (LoadLibrary, GetProcAddress, FreeLibrary) over dlopen/dlsym/dlclose.
   The path may be Windows-style (folder "\" file); its backslashes are read as "/". As on Windows, FreeLibrary
   releases only a handle LoadLibrary gave and returns 0 for anything else. */
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

#define MAX_HANDLES 64

static void *handles[MAX_HANDLES];

void *LoadLibrary(const char *dllToLoad)
{
    char *path = strdup(dllToLoad);
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    void *handle = dlopen(path, RTLD_NOW | RTLD_LOCAL);
    free(path);
    for (int i = 0; handle && i < MAX_HANDLES; i++)
        if (!handles[i])
        {
            handles[i] = handle;
            break;
        }
    return handle;
}

void *GetProcAddress(void *hModule, const char *procedureName)
{
    return hModule ? dlsym(hModule, procedureName) : NULL;
}

int FreeLibrary(void *hModule)
{
    for (int i = 0; hModule && i < MAX_HANDLES; i++)
        if (handles[i] == hModule)
        {
            handles[i] = NULL;
            return dlclose(hModule) == 0;
        }
    return 0;
}
