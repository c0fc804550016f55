/*
 * Stand-in for coredll.dll, the Windows CE system library that FrmScanMain calls through
 * DllImport. Built into libcoredll.so next to MelneVan.exe, where Mono finds it. Only the
 * functions that FrmScanMain imports are here.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/file.h>
#include <unistd.h>

#define ERROR_ALREADY_EXISTS 183
#define LOGPIXELSX 88
#define LOGPIXELSY 90

/*
 * A named event is a lock file in the temp folder, named after a hash of the name and held with
 * flock while the handle is open. When another process holds it, errno is ERROR_ALREADY_EXISTS,
 * which Mono hands to Marshal.GetLastWin32Error.
 */
intptr_t CreateEvent(void *attributes, int manualReset, int initialState, const char *name)
{
    char path[4096];
    unsigned long hash = 5381;
    const char *tmp = getenv("TMPDIR");
    const char *c;
    int fd, held;

    for (c = name ? name : ""; *c; c++)
        hash = hash * 33 + (unsigned char)*c;
    snprintf(path, sizeof path, "%s/coredll-event-%lx", tmp ? tmp : "/tmp", hash);
    fd = open(path, O_RDWR | O_CREAT, 0666);
    if (fd < 0)
        return 0;
    held = flock(fd, LOCK_EX | LOCK_NB) != 0;
    errno = held ? ERROR_ALREADY_EXISTS : 0;
    return fd;
}

int CloseHandle(intptr_t handle)
{
    return close((int)handle) == 0;
}

/* A null handle is no device context, and gives 0 as on the device. */
int GetDeviceCaps(void *hdc, int index)
{
    return hdc && (index == LOGPIXELSX || index == LOGPIXELSY) ? 96 : 0;
}

int GetCapture(void)
{
    return 0;
}

/* Every window draws on the one 96 dpi screen, whose device context is handle 1. */
intptr_t GetDC(intptr_t window)
{
    return 1;
}

int ReleaseDC(intptr_t window, intptr_t hdc)
{
    return 1;
}

/* There is no HHTaskBar and no parked window here. */
intptr_t FindWindow(const char *className, const char *windowName)
{
    return 0;
}

int ShowWindow(intptr_t window, int command)
{
    return 0;
}

int EnableWindow(intptr_t window, int enable)
{
    return 0;
}
