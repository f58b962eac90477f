/* Stand-in fix for Mono 6.8's SerialPort on a pseudo-terminal: the DTR/RTS ioctls TIOCMGET/TIOCMSET
   answer ENOTTY on a pty of current Linux kernels, so the port does not open. Preloaded (LD_PRELOAD)
   into the process that opens the port, it lets them succeed on a terminal. Build:
   gcc -shared -fPIC -o ptyfix.so ptyfix.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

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
	if (result < 0 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET) && isatty(fd)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		return 0;
	}
	return result;
}
