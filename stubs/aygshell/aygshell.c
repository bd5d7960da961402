/*
 * Stand-in for Windows Mobile's aygshell.dll (the shell helpers): SHIdleTimerReset, which restarts
 * the shell's idle timer so the device does not turn to the Today screen or lock. There is no such
 * shell here: the timer only notes when it was last restarted.
 */
#include <time.h>

static struct timespec shell_idle_reset;

void SHIdleTimerReset(void)
{
    clock_gettime(CLOCK_MONOTONIC, &shell_idle_reset);
}
