/*
 * Stand-in for the Windows message broadcast (user32 SendMessageTimeout), for machines that have
 * no Windows desktop. It exports SendMessageTimeoutA, the name and UTF-8 string that Mono resolves
 * CharSet.Auto to, appends each message as "<number in hex> <string>" to the file that
 * USER32_STUB_LOG names (default /tmp/user32-stub.log), and returns success.
 */
#include <stdio.h>
#include <stdlib.h>

long SendMessageTimeoutA(void *window, unsigned message, unsigned long wparam, const char *lparam,
	unsigned flags, unsigned timeout, unsigned long *result)
{
	const char *log = getenv("USER32_STUB_LOG");
	FILE *f = fopen(log && *log ? log : "/tmp/user32-stub.log", "a");
	if (f) {
		fprintf(f, "0x%04X %s\n", message, lparam ? lparam : "");
		fclose(f);
	}
	if (result) *result = 0;
	return 1;
}
