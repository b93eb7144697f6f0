/* Stand-in for a USB serial adapter's modem lines on a pty. Mono's SerialPort sets DTR and RTS with
 * TIOCM ioctls that a pty refuses ("Inappropriate ioctl for device"); loaded with LD_PRELOAD into the
 * process that opens the port, this answers TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC on a pty as an
 * adapter would (CTS, DSR and CD up, DTR and RTS as last set) and passes every other call through. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines = TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real_ioctl(fd, request, arg);
    if (result == -1 && (errno == ENOTTY || errno == EINVAL) && isatty(fd)) {
        int *bits = arg;
        int out = TIOCM_DTR | TIOCM_RTS;
        switch (request) {
        case TIOCMGET: *bits = lines; return 0;
        case TIOCMSET: lines = (lines & ~out) | (*bits & out); return 0;
        case TIOCMBIS: lines |= *bits & out; return 0;
        case TIOCMBIC: lines &= ~(*bits & out); return 0;
        }
    }
    return result;
}
