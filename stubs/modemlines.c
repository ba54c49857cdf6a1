/*
 * Stand-in for the modem control lines, which a pseudo-terminal does not have. Mono's
 * SerialPort.Open sets DTR and RTS, and on a pseudo-terminal that ioctl fails with ENOTTY, so
 * no port would open there. Loaded with LD_PRELOAD, this wraps ioctl: where TIOCMGET, TIOCMSET,
 * TIOCMBIS or TIOCMBIC fails with ENOTTY it answers success (TIOCMGET: no line set); every
 * other call goes to the real ioctl unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...) {
	static int (*realIoctl)(int, unsigned long, void *);
	va_list args;
	va_start(args, request);
	void *argument = va_arg(args, void *);
	va_end(args);
	if(!realIoctl) {
		realIoctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	}
	int result = realIoctl(fd, request, argument);
	if(result == -1 && errno == ENOTTY) {
		switch(request) {
			case TIOCMGET:
				*(int *)argument = 0;
				return 0;
			case TIOCMSET:
			case TIOCMBIS:
			case TIOCMBIC:
				return 0;
		}
	}
	return result;
}
