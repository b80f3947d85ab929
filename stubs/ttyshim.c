/* Stand-in for the cartridge reader's serial port (the real reader is a device this machine does not have).
 * An LD_PRELOAD library that lets Mono's SerialPort open the pseudo-terminal of stubs/reader.py:
 * where a pseudo-terminal answers ENOTTY to the custom baud rate ioctls (TIOCGSERIAL, TIOCSSERIAL)
 * or to the modem line ioctls (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC), the call succeeds instead.
 * Every other call passes through untouched.
 * Build: gcc -shared -fPIC -o stubs/libttyshim.so stubs/ttyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <linux/serial.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *argument;
    int result;

    va_start(args, request);
    argument = va_arg(args, void *);
    va_end(args);

    if (real_ioctl == NULL)
    {
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    }
    result = real_ioctl(fd, request, argument);
    if (result == -1 && errno == ENOTTY)
    {
        switch (request)
        {
            case TIOCGSERIAL:
                memset(argument, 0, sizeof(struct serial_struct));
                return 0;
            case TIOCMGET:
                *(int *)argument = 0;
                return 0;
            case TIOCSSERIAL:
            case TIOCMSET:
            case TIOCMBIS:
            case TIOCMBIC:
                return 0;
        }
    }
    return result;
}
