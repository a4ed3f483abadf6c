/* Stand-in for NVCRTCPY.dll, which checks, registers and removes report-table (receive info) files.
 * A file here is plain text with the lines DisplayName=..., EquipName=... and Version=major.minor.rev.
 * With bTrial set, or argv[1] /CHECKONLY, it only checks the file (returns 0); else /DEBUG registers
 * it and /REMOVE removes it (return 1) in the list NVCRTCPY.REG beside this library, one
 * "EquipName<TAB>DisplayName<TAB>Version" line a table. An unreadable or incomplete file returns -1.
 * Paths may use backslashes. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

typedef struct {
    unsigned dwSize;
    char szDisplayName[128];
    char szSubDisplayName[128];
    unsigned char cVersion[3];
} REPORTTABLEINFO;

static int read_table(const char *name, REPORTTABLEINFO *info)
{
    char path[4096], line[512];
    int found = 0;
    unsigned v[3];
    FILE *f;
    snprintf(path, sizeof path, "%s", name);
    for (char *p = path; *p; p++) if (*p == '\\') *p = '/';
    if (!(f = fopen(path, "r"))) return 0;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (strncasecmp(line, "DisplayName=", 12) == 0) {
            snprintf(info->szDisplayName, sizeof info->szDisplayName, "%s", line + 12);
            found |= 1;
        } else if (strncasecmp(line, "EquipName=", 10) == 0) {
            snprintf(info->szSubDisplayName, sizeof info->szSubDisplayName, "%s", line + 10);
            found |= 2;
        } else if (strncasecmp(line, "Version=", 8) == 0 && sscanf(line + 8, "%u.%u.%u", &v[0], &v[1], &v[2]) == 3
                   && v[0] < 256 && v[1] < 256 && v[2] < 256) {
            for (int i = 0; i < 3; i++) info->cVersion[i] = (unsigned char)v[i];
            found |= 4;
        }
    }
    fclose(f);
    return found == 7;
}

/* Rewrites the list without the table's line, and with it again when add is set. */
static int update_list(const REPORTTABLEINFO *info, int add)
{
    static char lines[256][512];
    char name[130], path[4096];
    int n = 0;
    Dl_info self;
    FILE *f;
    dladdr((void *)update_list, &self);
    snprintf(path, sizeof path, "%.*sNVCRTCPY.REG", (int)(strrchr(self.dli_fname, '/') + 1 - self.dli_fname), self.dli_fname);
    f = fopen(path, "r");
    snprintf(name, sizeof name, "%s\t", info->szSubDisplayName);
    while (f && n < 256 && fgets(lines[n], sizeof lines[n], f))
        if (strncmp(lines[n], name, strlen(name)) != 0) n++;
    if (f) fclose(f);
    if (!(f = fopen(path, "w"))) return 0;
    for (int i = 0; i < n; i++) fputs(lines[i], f);
    if (add)
        fprintf(f, "%s\t%s\t%u.%u.%u\n", info->szSubDisplayName, info->szDisplayName,
                info->cVersion[0], info->cVersion[1], info->cVersion[2]);
    return fclose(f) == 0;
}

int NvCRTCpy(int bTrial, int argc, char **argv, REPORTTABLEINFO *info)
{
    if (argc < 3 || !read_table(argv[argc - 1], info)) return -1;
    if (bTrial || strcasecmp(argv[1], "/CHECKONLY") == 0) return 0;
    if (strcasecmp(argv[1], "/DEBUG") == 0) return update_list(info, 1) ? 1 : -1;
    if (strcasecmp(argv[1], "/REMOVE") == 0) return update_list(info, 0) ? 1 : -1;
    return -1;
}
