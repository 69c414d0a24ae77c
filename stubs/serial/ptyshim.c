/*
 * Stand-in for the modem-line and UART parts of a real serial port, so that Mono's
 * System.IO.Ports.SerialPort can drive the spectrometer simulator's pseudo-terminal.
 * Preloaded into mono:  LD_PRELOAD=/path/to/ptyshim.so mono Program.exe
 * Build:  gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl
 *
 * On a terminal where the kernel refuses them (a pty), it answers:
 *  - TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC (DtrEnable/RtsEnable at Open): kept per descriptor;
 *  - TIOCGSERIAL/TIOCSSERIAL (the custom divisor Mono sets for baud rates such as 2000000).
 * And for ReadExisting on an empty buffer (FIONREAD gives 0, then Mono polls for the full
 * ReadTimeout and throws TimeoutException): the poll that follows such a FIONREAD returns at
 * once, and the zero-byte read after it returns 0, so ReadExisting returns "". Every other call
 * goes straight through.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <linux/serial.h>
#include <poll.h>
#include <stdarg.h>
#include <string.h>
#include <sys/ioctl.h>
#include <unistd.h>

#define MAX_FD 1024

static int modem_bits[MAX_FD];
/* 1: FIONREAD gave 0 bytes; 2: the poll after it was answered at once, with this timeout */
static char empty_state[MAX_FD];
static int empty_timeout[MAX_FD];

static int (*real_ioctl)(int, unsigned long, void *);
static int (*real_poll)(struct pollfd *, nfds_t, int);
static ssize_t (*real_read)(int, void *, size_t);

static void init(void)
{
    if (!real_ioctl)
    {
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
        real_poll = (int (*)(struct pollfd *, nfds_t, int))dlsym(RTLD_NEXT, "poll");
        real_read = (ssize_t (*)(int, void *, size_t))dlsym(RTLD_NEXT, "read");
    }
}

int ioctl(int fd, unsigned long request, ...)
{
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    init();

    int result = real_ioctl(fd, request, arg);
    int error = errno;
    if (fd < 0 || fd >= MAX_FD)
        return result;

    if (request == FIONREAD)
        empty_state[fd] = result == 0 && *(int *)arg == 0 && isatty(fd);
    else if (result == -1 && (error == ENOTTY || error == EINVAL) && isatty(fd))
    {
        switch (request)
        {
        case TIOCMGET:
            *(int *)arg = modem_bits[fd];
            return 0;
        case TIOCMSET:
            modem_bits[fd] = *(int *)arg;
            return 0;
        case TIOCMBIS:
            modem_bits[fd] |= *(int *)arg;
            return 0;
        case TIOCMBIC:
            modem_bits[fd] &= ~*(int *)arg;
            return 0;
        case TIOCGSERIAL:
            memset(arg, 0, sizeof(struct serial_struct));
            ((struct serial_struct *)arg)->baud_base = 24000000;
            return 0;
        case TIOCSSERIAL:
            return 0;
        }
    }
    errno = error;
    return result;
}

int poll(struct pollfd *fds, nfds_t nfds, int timeout)
{
    init();
    if (nfds == 1 && fds[0].fd >= 0 && fds[0].fd < MAX_FD && empty_state[fds[0].fd] == 1
        && (fds[0].events & POLLIN))
    {
        empty_state[fds[0].fd] = 2;
        empty_timeout[fds[0].fd] = timeout;
        fds[0].revents = POLLIN;
        return 1;
    }
    return real_poll(fds, nfds, timeout);
}

ssize_t read(int fd, void *buf, size_t count)
{
    init();
    if (fd >= 0 && fd < MAX_FD && empty_state[fd])
    {
        int answered = empty_state[fd] == 2;
        empty_state[fd] = 0;
        if (answered && count == 0)
            return 0;
        if (answered)
        {
            /* The poll answered early was for a real read: wait as it would have. */
            struct pollfd p = { fd, POLLIN, 0 };
            real_poll(&p, 1, empty_timeout[fd]);
        }
    }
    return real_read(fd, buf, count);
}
