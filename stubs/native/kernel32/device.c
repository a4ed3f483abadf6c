/* Stand-in for the sensor drivers behind kernel32 CreateFile / DeviceIoControl / CloseHandle: the devices
 * \\.\ESMTHERM, \\.\VOLTFAN and \\.\ESMWATER answer their IOCTL codes from sensor readings in the kernel's hwmon
 * layout (<dir>/hwmon<M>/temp<N>_input, in<N>_input/_max/_min, fan<N>_input/_min, leak<N>_alarm), where <dir> is
 * /sys/class/hwmon or the folder that the environment variable HWMON_DIR names. A sensor without its file is not
 * fitted (ERROR_NOT_SUPPORTED). A device handle is a descriptor, closed by CloseHandle of kernel32/mapping.c. Win32
 * error codes are handed back through errno (Mono's SetLastError). */
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

#define ERROR_INVALID_FUNCTION 1
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_GEN_FAILURE 31
#define ERROR_NOT_SUPPORTED 50
#define ERROR_INSUFFICIENT_BUFFER 122

typedef struct { int current, high, low; } RasValue;

void *CreateFileA(const char *name, unsigned access, unsigned share, void *security, unsigned disposition,
                  unsigned flags, void *templ)
{
    const char *root = getenv("HWMON_DIR");
    int fd;
    if (strcasecmp(name, "\\\\.\\ESMTHERM") && strcasecmp(name, "\\\\.\\VOLTFAN") && strcasecmp(name, "\\\\.\\ESMWATER")) {
        errno = ERROR_FILE_NOT_FOUND;
        return (void *)-1;
    }
    fd = open(root && *root ? root : "/sys/class/hwmon", O_RDONLY | O_DIRECTORY);
    if (fd < 0) {
        errno = ERROR_FILE_NOT_FOUND;
        return (void *)-1;
    }
    return (void *)(long)fd;
}

/* Reads <dir>/hwmon<M>/<file> of the first chip that has it: 0 done, ERROR_NOT_SUPPORTED when none has it,
 * ERROR_GEN_FAILURE when it holds no number. */
static int read_value(int dirfd, const char *file, long *value)
{
    char path[512];
    int result = ERROR_NOT_SUPPORTED;
    struct dirent *entry;
    DIR *dir = fdopendir(dup(dirfd));
    if (!dir) return ERROR_GEN_FAILURE;
    rewinddir(dir);
    while (result == ERROR_NOT_SUPPORTED && (entry = readdir(dir))) {
        FILE *f;
        int fd;
        if (strncmp(entry->d_name, "hwmon", 5)) continue;
        snprintf(path, sizeof path, "%s/%s", entry->d_name, file);
        if ((fd = openat(dirfd, path, O_RDONLY)) < 0) continue;
        f = fdopen(fd, "r");
        result = f && fscanf(f, "%ld", value) == 1 ? 0 : ERROR_GEN_FAILURE;
        if (f) fclose(f); else close(fd);
    }
    closedir(dir);
    return result;
}

/* Limits that the chip does not give read as 0. */
static int read_ras(int dirfd, const char *prefix, int n, RasValue *ras)
{
    char file[64];
    long value;
    int result;
    snprintf(file, sizeof file, "%s%d_input", prefix, n);
    if ((result = read_value(dirfd, file, &value))) return result;
    ras->current = value;
    snprintf(file, sizeof file, "%s%d_max", prefix, n);
    ras->high = read_value(dirfd, file, &value) == 0 ? value : 0;
    snprintf(file, sizeof file, "%s%d_min", prefix, n);
    ras->low = read_value(dirfd, file, &value) == 0 ? value : 0;
    return 0;
}

int DeviceIoControl(void *handle, unsigned code, void *in, unsigned inSize, void *out, unsigned outSize,
                    unsigned *returned, void *overlapped)
{
    int dirfd = (int)(long)handle;
    unsigned device = code >> 16, function = (code >> 2) & 0xFFF;
    unsigned size = sizeof(int);
    int result;
    long value;
    char file[64];
    RasValue ras;
    if (device == 0x8106 && function >= 0xF10 && function <= 0xF1F) {
        snprintf(file, sizeof file, "temp%u_input", function - 0xF10 + 1);
        if (!(result = read_value(dirfd, file, &value))) value /= 1000;
    } else if (device == 0x810D && function >= 0xFF0 && function <= 0xFF1) {
        snprintf(file, sizeof file, "leak%u_alarm", function - 0xFF0 + 1);
        result = read_value(dirfd, file, &value);
    } else if (device == 0x810C && function >= 0xF60 && function <= 0xF7F) {
        size = sizeof ras;
        result = read_ras(dirfd, "in", function - 0xF60, &ras);
    } else if (device == 0x810C && function >= 0xF90 && function <= 0xF9B) {
        size = sizeof ras;
        result = read_ras(dirfd, "fan", function - 0xF90 + 1, &ras);
    } else {
        result = ERROR_INVALID_FUNCTION;
    }
    if (!result && outSize < size) result = ERROR_INSUFFICIENT_BUFFER;
    if (result) {
        errno = result;
        return 0;
    }
    if (size == sizeof ras) memcpy(out, &ras, size);
    else *(int *)out = (int)value;
    if (returned) *returned = size;
    return 1;
}
