/* Stand-in for a real serial port's modem lines and line settings on a pty (LD_PRELOAD library).
 * Mono 6.8's SerialPort.Open() sets DTR/RTS with modem-line ioctls that a pty refuses; when the
 * real ioctl fails on one of those with ENOTTY or EINVAL, this answers as a real port would.
 * It also sets parity, which a Linux pty drops (it forces CS8 and clears PARENB), so glibc's
 * tcsetattr, checking what was set, fails with EINVAL: that alone counts as success here.
 * Build: gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

static int modemLines_ = 0;                     /* DTR, RTS, ... as TIOCM_* bits */

int ioctl(int fd, unsigned long request, ...)
{
    static int (*realIoctl)(int, unsigned long, ...) = 0;
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!realIoctl)
        realIoctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = realIoctl(fd, request, arg);
    if (result != -1 || (errno != ENOTTY && errno != EINVAL))
        return result;
    switch (request)
    {
    case TIOCMGET: *(int *)arg = modemLines_; return 0;
    case TIOCMSET: modemLines_ = *(int *)arg; return 0;
    case TIOCMBIS: modemLines_ |= *(int *)arg; return 0;
    case TIOCMBIC: modemLines_ &= ~*(int *)arg; return 0;
    default: return result;
    }
}

int tcsetattr(int fd, int actions, const struct termios *termios)
{
    static int (*realTcsetattr)(int, int, const struct termios *) = 0;
    struct termios now;
    int result;

    if (!realTcsetattr)
        realTcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
    result = realTcsetattr(fd, actions, termios);
    if (result == -1 && errno == EINVAL && tcgetattr(fd, &now) == 0
        && ((now.c_cflag ^ termios->c_cflag) & ~(tcflag_t)(CSIZE | PARENB)) == 0)
        return 0;                               /* All set but what a pty drops */
    return result;
}
