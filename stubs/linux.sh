#!/bin/sh
# Linux helper (not part of the program): builds stubs/ptyfix.so and runs the given command with it preloaded.
# With --printer first, it also starts the fiscal printer stand-in on the link COM1 in the current folder,
# its paper in journal.txt, for as long as the command runs.
set -e
stubs=$(cd "$(dirname "$0")" && pwd)
gcc -shared -fPIC -o "$stubs/ptyfix.so" "$stubs/ptyfix.c" -ldl
if [ "$1" = --printer ]; then
	shift
	dotnet build -v q -nologo "$stubs/FiscalPrinter" >/dev/null
	socat pty,link=COM1,raw,echo=0,ignoreeof EXEC:"mono $stubs/FiscalPrinter/bin/Debug/net48/FiscalPrinter.exe journal.txt" &
	trap 'kill $!' EXIT
	trap 'exit 1' INT TERM
	sleep 1
fi
LD_PRELOAD="$stubs/ptyfix.so" "$@"
