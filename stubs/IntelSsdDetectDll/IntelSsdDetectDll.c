/* Stand-in for IntelSsdDetectDll.dll, the device library that counts this machine's Intel SSDs. There
   is no such device here: each count comes from a setting, the environment variable INTEL_SSD_COUNT
   (getCountIntelDrives) or INTEL_SSD_COUNT2 (getCountIntelDrives2), and is 0 when it is unset.
   The build makes it libIntelSsdDetectDll.so beside the CAS application. */
#include <stdlib.h>

static int count(const char *setting)
{
    const char *value = getenv(setting);
    return value ? atoi(value) : 0;
}

int getCountIntelDrives(void) { return count("INTEL_SSD_COUNT"); }

int getCountIntelDrives2(void) { return count("INTEL_SSD_COUNT2"); }
