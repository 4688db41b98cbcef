/* Stand-in for the Windows host of Module1 on Linux: the few kernel32 and msvcrt calls that it
   makes. Not Windows: built as kernel32.dll.so, user32.dll.so, msvcrt.dll.so and mfc140.dll.so
   by Win32Stub.targets. strrchr and free come from the C library that this file links. */
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define INVALID_FILE_ATTRIBUTES 0xFFFFFFFFu
#define FILE_ATTRIBUTE_DIRECTORY 0x10u
#define FILE_ATTRIBUTE_NORMAL 0x80u

/* A copy of a Windows path with '\' read as '/'; the caller frees it */
static char *unix_path(const char *path)
{
    char *copy = strdup(path), *c;
    for (c = copy; *c; c++)
        if (*c == '\\')
            *c = '/';
    return copy;
}

unsigned GetFileAttributesA(const char *lpFileName)
{
    struct stat st;
    char *path = unix_path(lpFileName);
    int found = stat(path, &st) == 0;
    free(path);
    if (!found)
        return INVALID_FILE_ATTRIBUTES;
    return S_ISDIR(st.st_mode) ? FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE_NORMAL;
}

int CreateDirectoryA(const char *lpPathName, void *lpSecurityAttributes)
{
    char *path = unix_path(lpPathName);
    int made = mkdir(path, 0777) == 0;
    free(path);
    return made;
}

int lstrlenA(const char *lpString)
{
    return lpString ? (int)strlen(lpString) : 0;
}

char *_strdup(const char *source)
{
    return strdup(source);
}
