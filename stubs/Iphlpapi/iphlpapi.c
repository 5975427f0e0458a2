/*
 * Stand-in for Windows' IP Helper (Iphlpapi.dll), built as libIphlpapi.so so that Mono loads it
 * for RoutingHelper.IpRoutingHelper off Windows. It holds only the two calls that IpRoutingHelper makes:
 * GetIpForwardTable gives this machine's real IPv4 routes (/proc/net/route) followed by the rows that
 * this process added; CreateIpForwardEntry adds a row to this process's table and never touches the
 * machine's routes.
 */
#include <net/if.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define NO_ERROR 0
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define FORWARD_TYPE_DIRECT 3
#define FORWARD_TYPE_INDIRECT 4
#define FORWARD_PROTO_NETMGMT 3
#define MAX_ROUTES 256

typedef uint32_t DWORD;

/* MIB_IPFORWARDROW: 14 DWORDs, addresses in network byte order. */
typedef struct
{
    DWORD dwForwardDest;
    DWORD dwForwardMask;
    DWORD dwForwardPolicy;
    DWORD dwForwardNextHop;
    DWORD dwForwardIfIndex;
    DWORD dwForwardType;
    DWORD dwForwardProto;
    DWORD dwForwardAge;
    DWORD dwForwardNextHopAS;
    DWORD dwForwardMetric1;
    DWORD dwForwardMetric2;
    DWORD dwForwardMetric3;
    DWORD dwForwardMetric4;
    DWORD dwForwardMetric5;
} MIB_IPFORWARDROW;

static MIB_IPFORWARDROW added_rows[MAX_ROUTES];
static DWORD added_count;

/* Reads the machine's IPv4 routes into rows (at most max); returns how many there are. */
static DWORD read_machine_routes(MIB_IPFORWARDROW *rows, DWORD max)
{
    char line[512], iface[IF_NAMESIZE + 1];
    unsigned int dest, gateway, flags, refcnt, use, metric, mask;
    DWORD count = 0;
    FILE *file = fopen("/proc/net/route", "r");

    if (file == NULL)
    {
        return 0;
    }
    fgets(line, sizeof line, file); /* the header */
    while (fgets(line, sizeof line, file) != NULL)
    {
        if (sscanf(line, "%16s %x %x %x %u %u %u %x", iface, &dest, &gateway, &flags, &refcnt, &use,
                   &metric, &mask) != 8)
        {
            continue;
        }
        if (rows != NULL && count < max)
        {
            /* /proc/net/route prints the address as it lies in memory: network byte order as is. */
            MIB_IPFORWARDROW *row = &rows[count];
            memset(row, 0, sizeof *row);
            row->dwForwardDest = dest;
            row->dwForwardMask = mask;
            row->dwForwardNextHop = gateway;
            row->dwForwardIfIndex = if_nametoindex(iface);
            row->dwForwardType = gateway == 0 ? FORWARD_TYPE_DIRECT : FORWARD_TYPE_INDIRECT;
            row->dwForwardProto = FORWARD_PROTO_NETMGMT;
            row->dwForwardMetric1 = metric;
            row->dwForwardMetric2 = row->dwForwardMetric3 = row->dwForwardMetric4 = row->dwForwardMetric5 = (DWORD)-1;
        }
        count++;
    }
    fclose(file);
    return count;
}

DWORD GetIpForwardTable(void *pIpForwardTable, DWORD *pdwSize, int bOrder)
{
    DWORD machine_count = read_machine_routes(NULL, 0);
    DWORD needed = sizeof(DWORD) + (machine_count + added_count) * sizeof(MIB_IPFORWARDROW);
    MIB_IPFORWARDROW *rows;
    DWORD count;

    (void)bOrder;
    if (pdwSize == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    if (pIpForwardTable == NULL || *pdwSize < needed)
    {
        *pdwSize = needed;
        return ERROR_INSUFFICIENT_BUFFER;
    }
    rows = (MIB_IPFORWARDROW *)((char *)pIpForwardTable + sizeof(DWORD));
    count = read_machine_routes(rows, machine_count);
    if (count > machine_count)
    {
        count = machine_count; /* a route appeared between the two reads */
    }
    memcpy(rows + count, added_rows, added_count * sizeof(MIB_IPFORWARDROW));
    *(DWORD *)pIpForwardTable = count + added_count;
    return NO_ERROR;
}

DWORD CreateIpForwardEntry(const MIB_IPFORWARDROW *pRoute)
{
    char name[IF_NAMESIZE];

    if (pRoute == NULL || added_count >= MAX_ROUTES || if_indextoname(pRoute->dwForwardIfIndex, name) == NULL)
    {
        return ERROR_INVALID_PARAMETER;
    }
    added_rows[added_count++] = *pRoute;
    return NO_ERROR;
}
