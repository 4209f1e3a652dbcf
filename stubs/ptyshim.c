// Stand-in for a serial device's modem lines (DTR, RTS, CTS, DSR, CD). Plain replacement so the
// library runs here: no serial device exists, so tests join ZigBeeCom to a pseudo-terminal pair made
// by socat, but a pty has no modem lines and Mono's SerialPort fails to open it ("Inappropriate ioctl
// for device" when it sets DTR). Loaded with LD_PRELOAD, this ioctl() answers the modem-line
// requests on a pty with success (the input lines CTS, DSR and CD always on) and passes every other
// call, and every call on anything that is not a pty, to the real ioctl.
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <sys/ioctl.h>

typedef int (*ioctl_fn)(int, unsigned long, ...);

// True when fd is the slave side of a pseudo-terminal (/dev/pts/N).
static int is_pty(int fd)
{
    char link[64];
    char path[256];
    ssize_t n;

    snprintf(link, sizeof link, "/proc/self/fd/%d", fd);
    n = readlink(link, path, sizeof path - 1);
    if (n < 0)
        return 0;
    path[n] = 0;
    return strncmp(path, "/dev/pts/", 9) == 0;
}

int ioctl(int fd, unsigned long request, ...)
{
    static ioctl_fn real_ioctl;
    va_list ap;
    void *arg;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);

    if ((request == TIOCMBIS || request == TIOCMBIC || request == TIOCMGET || request == TIOCMSET)
        && is_pty(fd))
    {
        // The output lines are taken as set; the input lines read as on.
        if (request == TIOCMGET && arg != NULL)
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
        return 0;
    }

    if (real_ioctl == NULL)
        real_ioctl = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");
    return real_ioctl(fd, request, arg);
}
