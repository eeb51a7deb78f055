/*
 * Stand-in for the Windows shell (Shell32.dll), which this machine lacks. It holds only
 * ShellExecuteExW, the one member the library calls (SystemFun.ShowFilePropertys).
 * It reads the SHELLEXECUTEINFOW in the shell's own layout and, as the shell does, refuses
 * (returns FALSE) one whose cbSize is not that structure's size. Otherwise it "shows" the
 * request by writing one line (verb, file, fMask, cbSize) to the file named by
 * SHELL32_STUB_LOG, else to standard output; it returns TRUE. No window is opened.
 * Built as libShell32.so beside the assembly that runs it (stubs/shell32.targets).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef uint16_t wchar16;

/* The shell's layout: handles are pointer-sized. */
typedef struct {
    uint32_t cbSize;
    uint32_t fMask;
    void *hwnd;
    const wchar16 *lpVerb;
    const wchar16 *lpFile;
    const wchar16 *lpParameters;
    const wchar16 *lpDirectory;
    int32_t nShow;
    void *hInstApp;
    void *lpIDList;
    const wchar16 *lpClass;
    void *hkeyClass;
    uint32_t dwHotKey;
    void *hIcon;
    void *hProcess;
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
    if (info->cbSize != sizeof(SHELLEXECUTEINFOW))
        return 0;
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
