/*
 * Stand-in for the two Windows Kernel32.dll timing calls that Belmeto's PerformanceCounter and
 * PerformanceCounterMeasure P/Invoke (QueryPerformanceFrequency, QueryPerformanceCounter), for
 * Mono off Windows. Built into libkernel32stub.so by Belmeto.csproj; Belmeto.dll.config maps
 * "Kernel32.dll" to it. The counter is CLOCK_MONOTONIC in nanoseconds, so the frequency is 1e9.
 * Both return a Win32 BOOL: nonzero on success.
 */
#include <stdint.h>
#include <time.h>

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000LL;
    return 1;
}

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec ts;
    if (clock_gettime(CLOCK_MONOTONIC, &ts) != 0)
        return 0;
    *count = (int64_t)ts.tv_sec * 1000000000LL + ts.tv_nsec;
    return 1;
}
