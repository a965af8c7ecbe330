/* Stand-in for newdev.dll (the Windows driver installer): records each call and reports no reboot. */
#include <stdio.h>
#include <stdint.h>
#include <stdlib.h>

/* The INF path comes as UTF-16 (LPWStr); the call is appended as one line to the file named by
   NEWDEV_LOG, or written to stderr when it is not set. */
static int record(const char *call, const uint16_t *fullInfPath, uint32_t flags)
{
    const char *name = getenv("NEWDEV_LOG");
    FILE *f = name ? fopen(name, "a") : stderr;
    if (!f)
        return 0;
    fprintf(f, "%s ", call);
    for (; *fullInfPath; fullInfPath++)
        fputc(*fullInfPath < 0x80 ? *fullInfPath : '?', f);
    fprintf(f, " %u\n", flags);
    if (name)
        fclose(f);
    return 1;
}

int DiInstallDriver(void *hwnd, const uint16_t *fullInfPath, uint32_t flags, int *needReboot)
{
    *needReboot = 0;
    return record("DiInstallDriver", fullInfPath, flags);
}

int DiUninstallDriver(void *hwnd, const uint16_t *fullInfPath, uint32_t flags, int *needReboot)
{
    *needReboot = 0;
    return record("DiUninstallDriver", fullInfPath, flags);
}
