/*
 * Stand-in for Windows' wininet.dll, built as libwininet.so for Mono: InternetGetConnectedState.
 * Connected when /proc/net/route lists a route on an interface other than lo. WININET_OFFLINE=1
 * stands for Windows' "work offline" setting: then the answer is offline whatever the routes.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define INTERNET_CONNECTION_LAN 0x2
#define INTERNET_CONNECTION_OFFLINE 0x20

static int has_route(void)
{
    FILE *routes = fopen("/proc/net/route", "r");
    char line[512], iface[64];
    int found = 0;

    if (routes == NULL)
        return 0;
    /* The first line is the column header. */
    if (fgets(line, sizeof line, routes) != NULL)
        while (!found && fgets(line, sizeof line, routes) != NULL)
            found = sscanf(line, "%63s", iface) == 1 && strcmp(iface, "lo") != 0;
    fclose(routes);
    return found;
}

int32_t InternetGetConnectedState(int32_t *flags, int32_t reserved)
{
    const char *offline = getenv("WININET_OFFLINE");
    (void)reserved;

    if (offline != NULL && strcmp(offline, "1") == 0) {
        *flags = INTERNET_CONNECTION_OFFLINE;
        return 0;
    }
    if (has_route()) {
        *flags = INTERNET_CONNECTION_LAN;
        return 1;
    }
    *flags = 0;
    return 0;
}
