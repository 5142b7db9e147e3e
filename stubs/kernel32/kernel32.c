/*
 * Stand-in for the two Windows Kernel32.dll timing calls that Belmeto's PerformanceCounter and
 * PerformanceCounterMeasure P/Invoke (QueryPerformanceFrequency, QueryPerformanceCounter), for
 * Mono off Windows. Built into libkernel32stub.so by Belmeto.csproj; Belmeto.dll.config maps
 * "Kernel32.dll" to it. The counter is CLOCK_MONOTONIC in 100 ns units, so the frequency is 1e7, as
 * on current Windows and as Mono's Stopwatch: PerformanceCounters.Add's TimeSpan and Stopwatch
 * overloads pass their ticks through unchanged and agree with PerformanceCounterMeasure.
 * Both return a Win32 BOOL: nonzero on success.
 */
#include <stdint.h>
#include <time.h>

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 10000000LL;
    return 1;
}

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec ts;
    if (clock_gettime(CLOCK_MONOTONIC, &ts) != 0)
        return 0;
    *count = (int64_t)ts.tv_sec * 10000000LL + ts.tv_nsec / 100;
    return 1;
}

/*
 * The Windows console calls of log4net's ColoredConsoleAppender, which Belmeto's
 * LockColoredConsoleAppender derives from (log4net.dll.config maps them here). Text goes through
 * the managed stream; a colour attribute becomes an ANSI escape when the handle is a terminal.
 */
#include <stdio.h>
#include <string.h>
#include <unistd.h>

unsigned int GetConsoleOutputCP(void)
{
    /* US-ASCII: Mono's UTF-8 encodings would start every output with a byte order mark; non-ASCII
       characters of console log lines show as '?' (debug.log keeps them). */
    return 20127;
}

intptr_t GetStdHandle(int32_t std_handle)
{
    return std_handle == -12 ? STDERR_FILENO : STDOUT_FILENO;
}

int GetConsoleScreenBufferInfo(intptr_t handle, unsigned char *info)
{
    memset(info, 0, 22);
    info[8] = 7; /* wAttributes: white on black */
    return 1;
}

int SetConsoleTextAttribute(intptr_t handle, uint16_t attr)
{
    static const char ansi[8] = { 0, 4, 2, 6, 1, 5, 3, 7 }; /* Windows BGR bits to ANSI RGB */
    char esc[32];
    int len;
    if (!isatty((int)handle))
        return 1;
    if (attr == 7)
        len = snprintf(esc, sizeof esc, "\033[0m");
    else if ((attr >> 4) & 7)
        len = snprintf(esc, sizeof esc, "\033[0;%d;%dm", (attr & 8 ? 90 : 30) + ansi[attr & 7], 40 + ansi[(attr >> 4) & 7]);
    else
        len = snprintf(esc, sizeof esc, "\033[0;%dm", (attr & 8 ? 90 : 30) + ansi[attr & 7]);
    return write((int)handle, esc, len) == len;
}
