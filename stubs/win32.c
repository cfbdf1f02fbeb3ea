/* Stand-in of Windows and of the keyboard, for running the suite under Mono on Linux; not Windows code.
 * Built as libkernel32.so, with libUser32.so, libhid.so and libsetupapi.so linked to it, so that all share one state.
 * The HID devices are listed in the text file that HID_DEVICES names, a line a device:
 *   <hardware ID> <device path> [old]
 * where "old" marks the older firmware, which refuses state 2. CreateFile opens the device path (a file);
 * HidD_SetFeature appends each report it accepts to that file as "<report ID>,<state>". */
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct { char id[512], path[512]; int old; } device;
typedef struct { uint32_t cbSize; uint8_t guid[16]; uint32_t flags; uintptr_t reserved; } interface_data;
typedef struct { uint32_t cbSize; uint8_t guid[16]; uint32_t devInst; uintptr_t reserved; } devinfo_data;

static device devices[64];
static uint32_t device_count;
static char old_firmware[1024];

static void put_utf16(uint8_t *out, const char *s)
{
    do { out[0] = (uint8_t)*s; out[1] = 0; out += 2; } while (*s++);
}

/* user32: the power notifications are accepted; the messages come from whoever plays Windows. */
void *RegisterPowerSettingNotification(void *recipient, void *guid, int flags) { return (void *)1; }

/* hid */
void HidD_GetHidGuid(uint8_t *guid)
{
    static const uint8_t hid[16] = { 0xb2, 0x55, 0x1e, 0x4d, 0x6f, 0xf1, 0xcf, 0x11, 0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 };
    memcpy(guid, hid, 16);
}

uint8_t HidD_SetFeature(intptr_t handle, const uint8_t *buffer, int length)
{
    char line[32];
    int n;
    if (handle < 0 || length < 2 || (handle < 1024 && old_firmware[handle] && buffer[1] == 2))
        return 0;
    n = snprintf(line, sizeof line, "%d,%d\n", buffer[0], buffer[1]);
    return write((int)handle, line, n) == n;
}

/* setupapi: the device list is read anew each time it is asked for. */
void *SetupDiGetClassDevsW(void *guid, void *enumerator, void *parent, uint32_t flags)
{
    const char *name = getenv("HID_DEVICES");
    FILE *f = name ? fopen(name, "r") : NULL;
    char line[1100], mark[8];
    device_count = 0;
    if (!f)
        return (void *)-1;
    while (device_count < 64 && fgets(line, sizeof line, f)) {
        device *d = &devices[device_count];
        mark[0] = 0;
        if (sscanf(line, "%511s %511s %7s", d->id, d->path, mark) >= 2) {
            d->old = strcmp(mark, "old") == 0;
            device_count++;
        }
    }
    fclose(f);
    return devices;
}

int SetupDiEnumDeviceInterfaces(void *set, void *info, void *guid, uint32_t index, interface_data *data)
{
    if (index >= device_count)
        return 0;
    data->flags = 1;
    data->reserved = index;
    return 1;
}

int SetupDiGetDeviceInterfaceDetailW(void *set, interface_data *data, uint8_t *detail, uint32_t size, uint32_t *required, devinfo_data *info)
{
    device *d = &devices[data->reserved];
    uint32_t need = 4 + 2 * (strlen(d->path) + 1);
    *required = need;
    info->devInst = data->reserved;
    if (!detail || size < need)
        return 0;
    put_utf16(detail + 4, d->path);
    return 1;
}

int SetupDiGetDeviceRegistryPropertyW(void *set, devinfo_data *info, uint32_t property, uint32_t *type, uint8_t *buffer, uint32_t size, uint32_t *required)
{
    device *d = &devices[info->devInst];
    uint32_t need = 2 * (strlen(d->id) + 2);
    *required = need;
    *type = 7; /* REG_MULTI_SZ */
    if (property != 1 || !buffer || size < need)
        return 0;
    put_utf16(buffer, d->id);
    buffer[need - 2] = buffer[need - 1] = 0;
    return 1;
}

int SetupDiDestroyDeviceInfoList(void *set) { return 1; }

/* kernel32 */
intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, void *security, uint32_t creation, uint32_t attributes, void *template_file)
{
    int fd = open(name, O_WRONLY | O_APPEND);
    uint32_t i;
    if (fd >= 0 && fd < 1024) {
        old_firmware[fd] = 0;
        for (i = 0; i < device_count; i++)
            if (strcmp(devices[i].path, name) == 0)
                old_firmware[fd] = devices[i].old;
    }
    return fd;
}

int CloseHandle(intptr_t handle) { return handle >= 0 && close((int)handle) == 0; }
