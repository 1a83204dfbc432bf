/*
 * Stand-in for the modem lines of a real serial port, loaded with LD_PRELOAD so that Mono's
 * SerialPort can open a pseudo-terminal made by socat: a pty has no modem lines, and the
 * TIOCMGET / TIOCMSET / TIOCMBIS / TIOCMBIC calls that Open and DtrEnable make fail there with
 * ENOTTY. Those calls answer success instead (TIOCMGET: no lines set); every other call goes
 * to the real ioctl unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
    {
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    }
    result = real_ioctl(fd, request, arg);
    if (result < 0 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
        {
            *(int *)arg = 0;
        }
        errno = 0;
        result = 0;
    }
    return result;
}
