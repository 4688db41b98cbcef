/* Stand-in for the Windows host of Module1 on Linux: the few kernel32, msvcrt, user32 and MFC
   calls that it makes. Not Windows or MFC; its windows are small records of its own. Built as
   kernel32.dll.so, user32.dll.so, msvcrt.dll.so and mfc140.dll.so by Win32Stub.targets. strrchr
   and free come from the C library that this file links. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <sys/mman.h>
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

#define PBM_SETRANGE 0x0401
#define PBM_SETPOS 0x0402
#define PBM_SETSTEP 0x0404
#define PBM_STEPIT 0x0405
#define BM_GETCHECK 0x00F0
#define BM_SETCHECK 0x00F1
#define WINDOW_HANDLE_OFFSET 32

/* A window: a window handle points to one */
struct window
{
    int id, enabled, check;
    int low, high, step, pos;
};

static struct window *new_window(int id)
{
    struct window *w = calloc(1, sizeof *w);
    w->id = id;
    w->enabled = 1;
    w->high = 100;
    w->step = 10;
    return w;
}

int SendMessageA(struct window *w, unsigned msg, unsigned wParam, int lParam)
{
    int previous;
    switch (msg)
    {
    case PBM_SETRANGE:
        previous = (w->high << 16) | (w->low & 0xFFFF);
        w->low = (short)(lParam & 0xFFFF);
        w->high = (short)((unsigned)lParam >> 16);
        return previous;
    case PBM_SETPOS:
        previous = w->pos;
        w->pos = (int)wParam < w->low ? w->low : (int)wParam > w->high ? w->high : (int)wParam;
        return previous;
    case PBM_SETSTEP:
        previous = w->step;
        w->step = (int)wParam;
        return previous;
    case PBM_STEPIT:
        previous = w->pos;
        w->pos += w->step;
        if (w->pos > w->high)
            w->pos = w->low;
        return previous;
    case BM_SETCHECK:
        w->check = (int)wParam;
        return 0;
    case BM_GETCHECK:
        return w->check;
    }
    return 0;
}

int EnableWindow(struct window *w, int bEnable)
{
    int wasDisabled = !w->enabled;
    w->enabled = bEnable != 0;
    return wasDisabled;
}

int IsWindowEnabled(struct window *w)
{
    return w->enabled;
}

int GetDlgCtrlID(struct window *w)
{
    return w->id;
}

/* MFC: the window's handle is stored at Module1's WindowHandleOffset of a CWnd */
int CreateDialog(char *dialog, const char *lpszTemplateName, void *pParentWnd)
{
    *(struct window **)(dialog + WINDOW_HANDLE_OFFSET) = new_window(0);
    return 1;
}

void DDX_Control(void *pDX, int nIDC, char *rControl)
{
    struct window **handle = (struct window **)(rControl + WINDOW_HANDLE_OFFSET);
    if (!*handle)
        *handle = new_window(nIDC);
}

/* Prints the box and answers with its first button */
int WndMessageBox(void *window, const char *lpszText, const char *lpszCaption, unsigned nType)
{
    static const int firstButton[] = { 1, 1, 3, 6, 6, 4 }; /* IDOK, IDOK, IDABORT, IDYES, IDYES, IDRETRY */
    printf("%s: %s\n", lpszCaption ? lpszCaption : "", lpszText);
    fflush(stdout);
    return (nType & 0xF) < 6 ? firstButton[nType & 0xF] : 1;
}

#define LOW_MEMORY_SIZE (16 << 20)

/* Memory below 2 GB, whose addresses fit the 4-byte fields of x86 MFC objects. Taken in order
   from one mapping and never given back. */
static void *low_alloc(size_t size)
{
    static char *next, *end;
    char *block;
    if (!next)
    {
        next = mmap((void *)0x10000000, LOW_MEMORY_SIZE, PROT_READ | PROT_WRITE,
                    MAP_PRIVATE | MAP_ANONYMOUS | MAP_NORESERVE, -1, 0);
        if (next == MAP_FAILED || (uintptr_t)next + LOW_MEMORY_SIZE > 0x80000000u)
        {
            fputs("stand-in: no memory below 2 GB for MFC strings\n", stderr);
            exit(1);
        }
        end = next + LOW_MEMORY_SIZE;
    }
    size = (size + 7) & ~(size_t)7;
    if (size > (size_t)(end - next))
    {
        fputs("stand-in: out of memory below 2 GB\n", stderr);
        exit(1);
    }
    block = next;
    next += size;
    return block;
}

/* A CString: 4 bytes that hold the address of its text */
static unsigned new_string(const char *text)
{
    char *copy = low_alloc(strlen(text) + 1);
    strcpy(copy, text);
    return (unsigned)(uintptr_t)copy;
}

/* Stands in for MFC's CString constructor from a C string */
void ConstructString(unsigned *str, const char *psz)
{
    *str = new_string(psz);
}

const char *GetStringPointer(const unsigned *str)
{
    return (const char *)(uintptr_t)*str;
}

int StringCompare(const unsigned *str, const char *psz)
{
    return strcmp(GetStringPointer(str), psz);
}

/* x86 CStringArray: vtable, data, size, max size, grow-by; 4 bytes each */
void SetAtGrow(unsigned *array, int nIndex, const unsigned *newElement)
{
    unsigned *data = (unsigned *)(uintptr_t)array[1], max, i;
    if ((unsigned)nIndex >= array[3])
    {
        max = nIndex + 1 + array[3];
        data = low_alloc(max * sizeof *data);
        memcpy(data, (void *)(uintptr_t)array[1], array[2] * sizeof *data);
        array[1] = (unsigned)(uintptr_t)data;
        array[3] = max;
    }
    for (i = array[2]; i < (unsigned)nIndex; i++)
        data[i] = new_string("");
    if ((unsigned)nIndex >= array[2])
        array[2] = nIndex + 1;
    data[nIndex] = new_string(GetStringPointer(newElement));
}

/* MFC throws a C++ exception here, which cannot cross into .NET: the caller goes on */
void AfxThrowInvalidArgException(void)
{
    fputs("invalid argument\n", stderr);
}
