/* Stand-in for setupapi.dll (device information sets): the COM-port interface class of this host holds no devices, so a set opens empty and enumeration ends at index 0. */
#include <stdlib.h>

typedef struct { int devices; } device_info_set;

void *SetupDiGetClassDevs(void *classGuid, unsigned int enumerator, void *hwndParent, unsigned int flags)
{
    device_info_set *set = malloc(sizeof(device_info_set));
    set->devices = 0;
    return set;
}

int SetupDiEnumDeviceInfo(void *deviceInfoSet, int memberIndex, void *deviceInfoData)
{
    device_info_set *set = deviceInfoSet;
    return memberIndex < set->devices;
}

int SetupDiDestroyDeviceInfoList(void *deviceInfoSet)
{
    free(deviceInfoSet);
    return 1;
}
