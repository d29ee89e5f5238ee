/*
 * Part of the serial-line stand-in (not project code): an LD_PRELOAD library that lets Mono's
 * System.IO.Ports.SerialPort open a pseudo terminal (one end of a socat pty pair) as if it were
 * a serial port. A pty has no modem lines, so the kernel refuses TIOCMGET/TIOCMSET/TIOCMBIS/
 * TIOCMBIC; SerialPort.Open sets RTS/DTR through them and fails ("Inappropriate ioctl for
 * device"). A rate with no Bxxx constant (the OBDLink SX's 500000) is set as a custom divisor
 * through TIOCGSERIAL/TIOCSSERIAL, which a pty refuses too. Here every ioctl goes to the real one
 * first; only when the real call refuses one of those six requests, it is answered from
 * per-descriptor variables that hold the modem lines and the serial settings.
 * Build: make -C stubs/ptypreload (gives bin/libptypreload.so); use: LD_PRELOAD=<path>/libptypreload.so.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <linux/serial.h>
#include <stdarg.h>
#include <sys/ioctl.h>

#define MAX_FDS 4096

static int modem_lines[MAX_FDS];
static struct serial_struct serial_settings[MAX_FDS];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int result;
    int *lines;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result != -1 || (errno != ENOTTY && errno != EINVAL) || fd < 0 || fd >= MAX_FDS)
        return result;

    lines = &modem_lines[fd];
    switch (request) {
    case TIOCMGET:
        *(int *)arg = *lines;
        return 0;
    case TIOCMSET:
        *lines = *(const int *)arg;
        return 0;
    case TIOCMBIS:
        *lines |= *(const int *)arg;
        return 0;
    case TIOCMBIC:
        *lines &= ~*(const int *)arg;
        return 0;
    case TIOCGSERIAL:
        *(struct serial_struct *)arg = serial_settings[fd];
        return 0;
    case TIOCSSERIAL:
        serial_settings[fd] = *(const struct serial_struct *)arg;
        return 0;
    default:
        return result;
    }
}
