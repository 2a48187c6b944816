/*
 * Stand-in for kernel32's device calls (CreateFile, DeviceIoControl, CloseHandle) that 005's
 * DrivePresenceMonitor sends to the SCSI adapters; this machine has no such devices. Built by
 * 005_PelvaRen's build into libkernel32.so, which PelvaRen.exe.config maps kernel32.dll to.
 * DeviceIoControl appends "<adapter> <ioctl code>" to $SENTINEL_HW_DIR/rescans (default
 * /tmp/sentinel-hw), so a person can see each rescan.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* The handle is the adapter's name. */
void *CreateFile(const char *name, unsigned access, unsigned share, void *security,
                 unsigned disposition, unsigned flags, void *templ)
{
    return strdup(name);
}

int DeviceIoControl(void *device, unsigned code, void *in, unsigned inSize, void *out,
                    unsigned outSize, unsigned *returned, void *overlapped)
{
    const char *dir = getenv("SENTINEL_HW_DIR");
    char path[4096];
    FILE *f;

    snprintf(path, sizeof path, "%s/rescans", dir && *dir ? dir : "/tmp/sentinel-hw");
    f = fopen(path, "a");
    if (f == NULL)
        return 0;
    fprintf(f, "%s 0x%x\n", (const char *)device, code);
    fclose(f);
    *returned = 0;
    return 1;
}

void *CloseHandle(void *handle)
{
    free(handle);
    return (void *)1;
}
