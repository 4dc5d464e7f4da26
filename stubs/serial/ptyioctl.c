/*
 * Serial device stand-in, part 2 of 2 (see serial.sh): a library preloaded into the test run.
 * Mono's SerialPort sets DTR and RTS through the modem-control ioctls, which a pseudo terminal
 * refuses with ENOTTY. Where the real ioctl refuses TIOCMGET, TIOCMSET, TIOCMBIS or TIOCMBIC,
 * this answers it from a line state kept for each file descriptor, so the port opens and its
 * modem lines read back what was set. Every other request goes to the real ioctl.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

#define MAX_FDS 1024
static int lineState[MAX_FDS];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    if (real_ioctl == NULL)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);

    int result = real_ioctl(fd, request, arg);
    int modem = request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC;
    if (result == 0 || !modem || errno != ENOTTY || fd < 0 || fd >= MAX_FDS || arg == NULL)
        return result;

    int *bits = (int *)arg;
    if (request == TIOCMGET)
        *bits = lineState[fd];
    else if (request == TIOCMSET)
        lineState[fd] = *bits;
    else if (request == TIOCMBIS)
        lineState[fd] |= *bits;
    else
        lineState[fd] &= ~*bits;
    errno = 0;
    return 0;
}
