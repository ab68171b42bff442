/* Stand-in for the Windows functions that Win32ReportsViewer calls (KERNEL32, USER32, MSVCR100)
   and for S3K.dll's InitDebugger, so that the module runs under Mono on Linux.
   Win32ReportsViewer.dll.config maps those DLLs here; memmove, operator new and delete go to libc.
   This build carries no Win32 string table: FindResourceW finds none, LoadStringW loads none. */
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <time.h>
#include <unistd.h>

#define ERROR_INVALID_HANDLE 6
#define ERROR_RESOURCE_DATA_NOT_FOUND 1812
#define ERROR_RESOURCE_TYPE_NOT_FOUND 1813
#define ERROR_RESOURCE_NAME_NOT_FOUND 1814

static __thread uint32_t last_error;
static uintptr_t pointer_cookie;

__attribute__((constructor)) static void init_pointer_cookie(void)
{
    pointer_cookie = ((uintptr_t) time(NULL) << 16 ^ (uintptr_t) getpid() ^ (uintptr_t) &pointer_cookie) | 1;
}

void *EncodePointer(void *ptr)
{
    return (void *) ((uintptr_t) ptr ^ pointer_cookie);
}

void *DecodePointer(void *ptr)
{
    return (void *) ((uintptr_t) ptr ^ pointer_cookie);
}

uint32_t GetLastError(void)
{
    return last_error;
}

void *GetModuleHandleW(const uint16_t *module_name)
{
    void *module = module_name ? NULL : dlopen(NULL, RTLD_LAZY);
    if (!module)
        last_error = ERROR_INVALID_HANDLE;
    return module;
}

void *FindResourceW(void *module, const uint16_t *name, const uint16_t *type)
{
    last_error = module ? ERROR_RESOURCE_TYPE_NOT_FOUND : ERROR_INVALID_HANDLE;
    return NULL;
}

uint32_t SizeofResource(void *module, void *resource)
{
    last_error = resource ? ERROR_RESOURCE_DATA_NOT_FOUND : ERROR_INVALID_HANDLE;
    return 0;
}

int LoadStringW(void *instance, uint32_t id, uint16_t *buffer, int buffer_max)
{
    if (buffer && buffer_max > 0)
        buffer[0] = 0;
    last_error = ERROR_RESOURCE_NAME_NOT_FOUND;
    return 0;
}

void _cexit(void)
{
    fflush(NULL);
}

int InitDebugger(const uint16_t *module_name, const uint16_t *config_name)
{
    return 0;
}
