/* Stands in for Windows' advapi32.dll: InitiateShutdown prints what it was asked instead of shutting the machine down. */
#include <stdio.h>

unsigned int InitiateShutdown(const char *machineName, const char *message, unsigned int gracePeriod, unsigned int shutdownFlags, unsigned int reason)
{
    printf("InitiateShutdown %s \"%s\" grace period %u flags %u reason %u\n", machineName, message, gracePeriod, shutdownFlags, reason);
    fflush(stdout);
    return 0;
}
