/*
 * Stand-in for the modem lines of the SMI bus's serial port, a device these machines lack
 * (see shared/SMIBUS.md). The bus itself is stood in for by smibus.py on a pseudo-terminal.
 *
 * Mono's SerialPort.Open sets DTR and RTS (FormMain.cs sets DtrEnable), and a pty refuses the
 * modem-line ioctls with ENOTTY ("Inappropriate ioctl for device"), so the port never opens.
 * Loaded into the program with LD_PRELOAD, this library wraps ioctl: it calls the real one and,
 * only when a TIOCMGET, TIOCMSET, TIOCMBIS or TIOCMBIC fails with ENOTTY, makes it succeed,
 * remembering DTR/RTS and reporting DSR, CTS and CD as present. Nothing else changes.
 *
 * Build:  gcc -Wall -shared -fPIC -o libmodemlines.so modemlines.c -ldl
 * Use:    LD_PRELOAD=/path/to/libmodemlines.so mono EasyMonitor.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines = TIOCM_DTR | TIOCM_RTS; /* what was last set on a port that has no lines */

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int rc;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

	rc = real_ioctl(fd, request, arg);
	if (rc != -1 || errno != ENOTTY || !arg)
		return rc;
	switch (request) {
	case TIOCMGET:
		*(int *)arg = lines | TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
		return 0;
	case TIOCMSET:
		lines = *(int *)arg & (TIOCM_DTR | TIOCM_RTS);
		return 0;
	case TIOCMBIS:
		lines |= *(int *)arg & (TIOCM_DTR | TIOCM_RTS);
		return 0;
	case TIOCMBIC:
		lines &= ~*(int *)arg;
		return 0;
	}
	return rc;
}
