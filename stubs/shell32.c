/*
 * Stand-in for the Windows shell (Shell32.dll), which this machine lacks. It holds only
 * ShellExecuteExW, the one member the library calls (SystemFun.ShowFilePropertys).
 * It reads the SHELLEXECUTEINFO as the C# struct marshals it and "shows" the request by
 * writing one line (verb, file, fMask, cbSize) to the file named by SHELL32_STUB_LOG,
 * else to standard output; it returns TRUE. No window is opened.
 * Built as libShell32.so beside the assembly that runs it (stubs/shell32.targets).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef uint16_t wchar16;

/* Same field order and sizes as FSLib.Windows.Dialogs.SystemFun.SHELLEXECUTEINFO. */
typedef struct {
    uint32_t cbSize;
    uint32_t fMask;
    int32_t hwnd;
    const wchar16 *lpVerb;
    const wchar16 *lpFile;
    const wchar16 *lpParameters;
    const wchar16 *lpDirectory;
    int32_t nShow;
    int32_t hInstApp;
    int32_t lpIDList;
    const wchar16 *lpClass;
    int32_t hekyClass;
    uint32_t dwHostkey;
    int32_t hIcon;
    int32_t hProcess;
} SHELLEXECUTEINFOW;

/* Writes a NUL-terminated UTF-16 string as UTF-8. */
static void put_utf16(FILE *out, const wchar16 *s)
{
    if (s == NULL) {
        fputs("(null)", out);
        return;
    }
    for (; *s; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[1] - 0xDC00);
            s++;
        }
        if (c < 0x80) {
            fputc((int)c, out);
        } else if (c < 0x800) {
            fputc(0xC0 | (c >> 6), out);
            fputc(0x80 | (c & 0x3F), out);
        } else if (c < 0x10000) {
            fputc(0xE0 | (c >> 12), out);
            fputc(0x80 | ((c >> 6) & 0x3F), out);
            fputc(0x80 | (c & 0x3F), out);
        } else {
            fputc(0xF0 | (c >> 18), out);
            fputc(0x80 | ((c >> 12) & 0x3F), out);
            fputc(0x80 | ((c >> 6) & 0x3F), out);
            fputc(0x80 | (c & 0x3F), out);
        }
    }
}

int ShellExecuteExW(SHELLEXECUTEINFOW *info)
{
    const char *path = getenv("SHELL32_STUB_LOG");
    FILE *out = path && *path ? fopen(path, "a") : stdout;
    if (out == NULL)
        return 0;
    fputs("verb=", out);
    put_utf16(out, info->lpVerb);
    fputs("\tfile=", out);
    put_utf16(out, info->lpFile);
    fprintf(out, "\tfMask=%u\tcbSize=%u\n", info->fMask, info->cbSize);
    if (out == stdout)
        fflush(out);
    else
        fclose(out);
    return 1;
}
