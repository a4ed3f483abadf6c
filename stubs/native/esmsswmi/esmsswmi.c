/* Stand-in for esmsswmi.dll, the SMBIOS driver's library: answers the driver's IOCTLs (number of structures
 * of a type; structure of a type by index, in the driver's record layouts) and the version query, from the
 * SMBIOS entries as the Linux kernel exports them: <dir>/<type>-<n>/raw and <dir>/../tables/smbios_entry_point,
 * where <dir> is $ESMSSWMI_ENTRIES, else /sys/firmware/dmi/entries. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define IOCTL_GET_STRUCTURE_TYPE_AND_OFFSET 0x81033D40u
#define IOCTL_GET_STRUCTURE_NUMBER 0x81033D48u
#define STRING_SIZE 80

/* A field of the driver's record: at dst, len bytes from the raw structure at src; len 0: the string whose
 * number is at src, in STRING_SIZE bytes. */
struct field { uint16_t dst, src, len; };
struct layout { uint8_t type; uint16_t size, index; const struct field *fields; };

static const struct field type4[] = {
    {0, 0, 4}, {4, 4, 0}, {84, 5, 2}, {86, 7, 0}, {166, 8, 8}, {174, 0x10, 0}, {254, 0x11, 15}, {511, 0x28, 2}, {0}};
static const struct field type17[] = {
    {0, 0, 16}, {16, 0x10, 0}, {96, 0x11, 0}, {176, 0x12, 5}, {503, 0x1C, 4}, {0}};
/* size and the place of the index ("Offset") that the caller puts in the request */
static const struct layout layouts[] = {{4, 513, 269, type4}, {17, 507, 181, type17}};

static const char *entries(void)
{
    const char *dir = getenv("ESMSSWMI_ENTRIES");
    return dir && *dir ? dir : "/sys/firmware/dmi/entries";
}

/* Reads <dir>/<type>-<n>/raw, or with n < 0 the entry point; the buffer is left NUL-padded. Returns the size read. */
static long read_entry(int type, int n, uint8_t *buf, size_t size)
{
    char path[4096];
    if (n < 0)
        snprintf(path, sizeof path, "%s/../tables/smbios_entry_point", entries());
    else
        snprintf(path, sizeof path, "%s/%d-%d/raw", entries(), type, n);
    FILE *f = fopen(path, "rb");
    if (!f)
        return -1;
    memset(buf, 0, size);
    long got = (long)fread(buf, 1, size - 2, f);
    fclose(f);
    return got;
}

unsigned char TALBEZOGetSmbiosByMs(void *device, uint32_t ioctl, uint8_t *in, int32_t in_size, uint8_t *out,
                                   int32_t out_size, uint32_t *returned, void *overlapped)
{
    static uint8_t raw[65536 + 2];
    (void)device;
    (void)overlapped;
    if (!in || !out || in_size < 4 || out_size < 4)
        return 0;
    if (ioctl == IOCTL_GET_STRUCTURE_NUMBER) {
        uint16_t n = 0;
        while (n < 0xFFFF && read_entry(in[0], n, raw, sizeof raw) >= 0)
            n++;
        memcpy(out + 2, &n, 2);
        *returned = 4;
        return 1;
    }
    if (ioctl != IOCTL_GET_STRUCTURE_TYPE_AND_OFFSET)
        return 0;
    for (size_t l = 0; l < sizeof layouts / sizeof *layouts; l++) {
        const struct layout *t = &layouts[l];
        if (t->type != in[0])
            continue;
        uint16_t index;
        if (in_size < t->size || out_size < t->size)
            return 0;
        memcpy(&index, in + t->index, 2);
        long got = read_entry(t->type, index, raw, sizeof raw);
        if (got < 2 || raw[1] > got)
            return 0;
        memset(out, 0, t->size);
        for (const struct field *f = t->fields; f->dst || f->src || f->len; f++) {
            if (f->len) {
                if (f->src < raw[1]) /* a shorter (older) structure leaves the rest 0 */
                    memcpy(out + f->dst, raw + f->src, f->src + f->len <= raw[1] ? f->len : raw[1] - f->src);
                continue;
            }
            /* strings follow the formatted area, numbered from 1 */
            const char *s = (const char *)raw + raw[1];
            int number = f->src < raw[1] ? raw[f->src] : 0;
            while (number > 1 && s < (const char *)raw + got) {
                s += strlen(s) + 1;
                number--;
            }
            if (number == 1 && s < (const char *)raw + got)
                strncpy((char *)out + f->dst, s, STRING_SIZE - 1);
        }
        memcpy(out + t->index, &index, 2);
        *returned = t->size;
        return 1;
    }
    return 0;
}

/* The SMBIOS version as major << 8 | minor, from the 2.x ("_SM_") or 3.x ("_SM3_") entry point. */
unsigned char TALBEZOGetSmbiosVerbyMs(uint32_t *version)
{
    uint8_t ep[64];
    long got = read_entry(0, -1, ep, sizeof ep);
    if (got >= 9 && !memcmp(ep, "_SM3_", 5))
        *version = ep[7] << 8 | ep[8];
    else if (got >= 8 && !memcmp(ep, "_SM_", 4))
        *version = ep[6] << 8 | ep[7];
    else
        return 0;
    return 1;
}
