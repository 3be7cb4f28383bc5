/* Part of the card-terminal stand-in. Mono's SerialPort sets the modem lines (DTR, RTS) when it
 * opens a port, which a pseudo-terminal refuses ("Inappropriate ioctl for device"), and asks for
 * even parity, which a pseudo-terminal drops (glibc then reports EINVAL). Loaded with LD_PRELOAD
 * into the process that opens the port, this lets both succeed on a pseudo-terminal. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <errno.h>
#include <sys/ioctl.h>
#include <termios.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result == -1 && (request == TIOCMBIS || request == TIOCMBIC || request == TIOCMGET || request == TIOCMSET)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}

int tcsetattr(int fd, int actions, const struct termios *termios)
{
    static int (*real_tcsetattr)(int, int, const struct termios *);
    if (!real_tcsetattr)
        real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
    int result = real_tcsetattr(fd, actions, termios);
    if (result == -1 && errno == EINVAL && (termios->c_cflag & PARENB)) {
        struct termios without_parity = *termios;
        without_parity.c_cflag &= ~PARENB;
        result = real_tcsetattr(fd, actions, &without_parity);
    }
    return result;
}
