/* Stand-in for the Alert Manager's amport.dll: the lock shared with the AM setting tool (flock on
 * $TMPDIR/amport.lock), the serial ports (/sys/class/tty), the RAS phonebook entries (the section
 * names of the phonebook file, $RASPHONE_PBK or /etc/ppp/rasphone.pbk) and the servers that
 * ExpressReport(MG) monitors (<WorkDir>/AMWORK/EXP/ExpMGServers.txt, WorkDir read from the NVBASE key
 * of Mono's registry, the open status from EXPOinf.ini beside it). */
#include <dirent.h>
#include <fcntl.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/file.h>
#include <time.h>
#include <unistd.h>

static int lock_fd = -1, lock_count;

int port_getLock(const char *caller, int wait, unsigned timeout)
{
    char path[4096];
    const char *tmp = getenv("TMPDIR");
    if (lock_count > 0) return ++lock_count;
    snprintf(path, sizeof path, "%s/amport.lock", tmp ? tmp : "/tmp");
    lock_fd = open(path, O_RDWR | O_CREAT, 0666);
    if (lock_fd < 0) return 0;
    for (unsigned waited = 0; flock(lock_fd, LOCK_EX | LOCK_NB) != 0; waited += 10) {
        if (!wait || waited >= timeout) {
            close(lock_fd);
            return 0;
        }
        usleep(10000);
    }
    return ++lock_count;
}

int port_releaseLock(const char *caller)
{
    if (lock_count == 0 || --lock_count > 0) return 1;
    flock(lock_fd, LOCK_UN);
    close(lock_fd);
    return 1;
}

/* Serial ports with a device behind them, joined by "'"; *count is the buffer size on entry. */
int port_getModemConnectedCommPortList(unsigned *count, char *list)
{
    DIR *dir = opendir("/sys/class/tty");
    struct dirent *e;
    size_t size = *count, used = 0;
    char path[512];
    *count = 0;
    list[0] = 0;
    if (!dir) return 1;
    while ((e = readdir(dir))) {
        size_t len = strlen(e->d_name);
        snprintf(path, sizeof path, "/sys/class/tty/%s/device", e->d_name);
        if (access(path, F_OK) != 0 || used + len + 2 > size) continue;
        used += sprintf(list + used, "%s%s", used ? "'" : "", e->d_name);
        (*count)++;
    }
    closedir(dir);
    return 1;
}

/* Entry names of the phonebook joined by '"'; 603 with the needed size when the buffer is small. */
unsigned port_getSysRasEntries(const char *phonebook, char *names, unsigned *size, unsigned *count)
{
    const char *path = phonebook ? phonebook : getenv("RASPHONE_PBK");
    FILE *f = fopen(path ? path : "/etc/ppp/rasphone.pbk", "r");
    char line[1024], all[65536] = "";
    size_t used = 0;
    *count = 0;
    while (f && fgets(line, sizeof line, f)) {
        char *end = strchr(line, ']');
        if (line[0] != '[' || !end || used + (end - line) + 1 >= sizeof all) continue;
        *end = 0;
        used += sprintf(all + used, "%s%s", used ? "\"" : "", line + 1);
        (*count)++;
    }
    if (f) fclose(f);
    if (used + 1 > *size) {
        *size = (unsigned)used + 1;
        if (used == 0) names[0] = 0;
        return used == 0 ? 0 : 603;
    }
    memcpy(names, all, used + 1);
    return 0;
}

/* HKLM\SOFTWARE\CALTETIX\NVBASE WorkDir from Mono's registry files, with '/' separators. */
static int work_dir(char *dir, size_t size)
{
    const char *reg = getenv("MONO_REGISTRY_PATH");
    char path[4096], text[8192], *at, *end;
    size_t len;
    FILE *f;
    snprintf(path, sizeof path, "%s/LocalMachine/software/caltetix/nvbase/values.xml", reg ? reg : "/etc/mono/registry");
    if (!(f = fopen(path, "r"))) return 0;
    len = fread(text, 1, sizeof text - 1, f);
    fclose(f);
    text[len] = 0;
    if (!(at = strstr(text, "name=\"WorkDir\"")) || !(at = strchr(at, '>')) || !(end = strchr(at, '<'))) return 0;
    snprintf(dir, size, "%.*s", (int)(end - at - 1), at + 1);
    for (char *p = dir; *p; p++) if (*p == '\\') *p = '/';
    return 1;
}

/* The "Setting" entry of the section [code] of EXPOinf.ini: the open status, 4 when not read. */
static unsigned open_status(const char *dir, const char *code)
{
    char path[4096], line[1024], header[300];
    unsigned status = 4;
    int in = 0;
    FILE *f;
    snprintf(path, sizeof path, "%s/AMWORK/EXP/EXPOinf.ini", dir);
    snprintf(header, sizeof header, "[%s]", code);
    if (!(f = fopen(path, "r"))) return status;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] == '[') {
            in = strcasecmp(line, header) == 0;
            if (in) status = 0;
        } else if (in && strncasecmp(line, "Setting=", 8) == 0) {
            status = (unsigned)atoi(line + 8);
        }
    }
    fclose(f);
    return status;
}

static FILE *servers;
static char servers_dir[4096];

int port_getRegServersInitial(void)
{
    char path[4200], line[1024];
    int count = 0;
    if (servers) fclose(servers);
    servers = NULL;
    if (!work_dir(servers_dir, sizeof servers_dir)) return 0;
    snprintf(path, sizeof path, "%s/AMWORK/EXP/ExpMGServers.txt", servers_dir);
    if (!(servers = fopen(path, "r"))) return 0;
    while (fgets(line, sizeof line, servers)) {
        char name[256];
        if (line[0] != '#' && sscanf(line, "%255s", name) == 1) count++;
    }
    rewind(servers);
    return count;
}

/* The next line "name ip usersystemcode expiredate(YYYYMMDD)"; an opened server whose expiry date
 * has passed reports status 2. */
int port_getNextServer(char *server, char *ip, char *code, unsigned *status, char *expire)
{
    char line[1024], today[16];
    time_t now = time(NULL);
    strftime(today, sizeof today, "%Y%m%d", localtime(&now));
    while (servers && fgets(line, sizeof line, servers)) {
        if (line[0] == '#' || sscanf(line, "%255s %15s %255s %15s", server, ip, code, expire) != 4) continue;
        *status = open_status(servers_dir, code);
        if (*status == 1 && strcmp(expire, today) < 0) *status = 2;
        return 1;
    }
    return 0;
}

int port_getRegServersRelease(void)
{
    if (servers) fclose(servers);
    servers = NULL;
    return 1;
}
