/*
 * pty_modem.c - stand-in for a USB serial adapter's modem lines, as an LD_PRELOAD library.
 *
 * A pseudo-terminal has no modem lines: the ioctls TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC
 * fail on it with ENOTTY ("Inappropriate ioctl for device"). Mono's SerialPort.Open sets DTR
 * through such an ioctl (in its native helper libMonoPosixHelper), so it cannot open a pty that
 * stands in for a probe's serial port (see stubs/probe.py).
 *
 * This library wraps ioctl(). Every call goes to the real ioctl first. Only when that call fails
 * with ENOTTY, the request is one of the four modem-line requests and the descriptor is a
 * terminal (a pty), it answers the request itself: it keeps the DTR/RTS bits per descriptor in a
 * small static table, reports them for TIOCMGET together with CTS, DSR and CD, which an attached
 * probe holds on, and returns 0. Real serial ports answer these requests themselves, so they are
 * never touched, and every other call is passed through unchanged.
 *
 * Build: gcc -shared -fPIC -o stubs/pty_modem.so stubs/pty_modem.c -ldl
 * Use:   LD_PRELOAD=/path/to/stubs/pty_modem.so mono Program.exe
 * Trace: set PTY_MODEM_DEBUG=1 to print each answered request on stderr.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <termios.h>
#include <unistd.h>

#define MAX_FDS 1024
/* Lines the far end (the probe) drives: always on, as for an attached device. */
#define INPUT_LINES (TIOCM_CTS | TIOCM_DSR | TIOCM_CD)
/* Lines the program drives. */
#define OUTPUT_LINES (TIOCM_DTR | TIOCM_RTS)

typedef int (*ioctl_fn)(int, unsigned long, ...);

static ioctl_fn real_ioctl;
static int out_bits[MAX_FDS];  /* DTR/RTS bits per descriptor */

static int is_modem_request(unsigned long req)
{
    return req == TIOCMGET || req == TIOCMSET || req == TIOCMBIS || req == TIOCMBIC;
}

/* A terminal character device: tcgetattr works (glibc issues that ioctl internally, so it does
 * not come back through this wrapper). */
static int is_tty(int fd)
{
    struct stat st;
    struct termios t;
    if (fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode))
        return 0;
    return tcgetattr(fd, &t) == 0;
}

int ioctl(int fd, unsigned long req, ...)
{
    va_list ap;
    void *arg;
    int rc, saved, entry_errno = errno;

    va_start(ap, req);
    arg = va_arg(ap, void *);
    va_end(ap);

    if (!real_ioctl) {
        real_ioctl = (ioctl_fn)dlsym(RTLD_NEXT, "ioctl");
        if (!real_ioctl) {
            errno = ENOSYS;
            return -1;
        }
    }

    rc = real_ioctl(fd, req, arg);
    if (rc != -1 || errno != ENOTTY || !is_modem_request(req) || fd < 0 || fd >= MAX_FDS
        || arg == NULL)
        return rc;
    saved = errno;
    if (!is_tty(fd)) {
        errno = saved;
        return rc;
    }

    int *bits = (int *)arg;
    switch (req) {
    case TIOCMGET:
        *bits = out_bits[fd] | INPUT_LINES;
        break;
    case TIOCMSET:
        out_bits[fd] = *bits & OUTPUT_LINES;
        break;
    case TIOCMBIS:
        out_bits[fd] |= *bits & OUTPUT_LINES;
        break;
    case TIOCMBIC:
        out_bits[fd] &= ~(*bits & OUTPUT_LINES);
        break;
    }
    if (getenv("PTY_MODEM_DEBUG"))
        fprintf(stderr, "pty_modem: fd %d req 0x%lx -> lines 0x%x\n", fd, req,
                out_bits[fd] | INPUT_LINES);
    errno = entry_errno;  /* a call that succeeds leaves errno as it found it */
    return 0;
}
