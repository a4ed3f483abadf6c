/* Stand-in for kernel32's PrivateProfile (INI file) functions: GetPrivateProfileString,
 * WritePrivateProfileString, GetPrivateProfileSection and GetPrivateProfileSectionNames, narrow
 * strings. Section and key names match without regard to case; values are trimmed. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAX_LINES 4096

/* Reads the file into trimmed lines; returns the count, or -1 when it cannot be read. */
static int read_lines(const char *path, char ***lines)
{
    FILE *f = path ? fopen(path, "r") : NULL;
    char buf[4096];
    int n = 0;
    *lines = calloc(MAX_LINES, sizeof(char *));
    if (!f) return -1;
    while (n < MAX_LINES && fgets(buf, sizeof buf, f)) {
        char *s = buf, *e;
        while (isspace((unsigned char)*s)) s++;
        e = s + strlen(s);
        while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
        (*lines)[n++] = strdup(s);
    }
    fclose(f);
    return n;
}

static void free_lines(char **lines, int n)
{
    for (int i = 0; i < n; i++) free(lines[i]);
    free(lines);
}

/* The section name of a "[name]" line, in place, or NULL. */
static char *section_of(char *line, char *buf, size_t size)
{
    size_t len = strlen(line);
    if (len < 2 || line[0] != '[' || line[len - 1] != ']' || len - 2 >= size) return NULL;
    memcpy(buf, line + 1, len - 2);
    buf[len - 2] = 0;
    return buf;
}

/* Index of the line after the header of the section, or -1. */
static int find_section(char **lines, int n, const char *section)
{
    char name[1024];
    for (int i = 0; i < n; i++)
        if (section_of(lines[i], name, sizeof name) && strcasecmp(name, section) == 0) return i + 1;
    return -1;
}

/* Index of the key's line inside the section starting at start, or -1. */
static int find_key(char **lines, int n, int start, const char *key)
{
    char name[1024];
    size_t klen = strlen(key);
    for (int i = start; i < n && !section_of(lines[i], name, sizeof name); i++) {
        char *eq = strchr(lines[i], '=');
        size_t len;
        if (!eq) continue;
        for (len = eq - lines[i]; len > 0 && isspace((unsigned char)lines[i][len - 1]); len--) ;
        if (len == klen && strncasecmp(lines[i], key, klen) == 0) return i;
    }
    return -1;
}

/* Copies src into dst of size bytes, cut to fit; returns the length copied. */
static unsigned copy_out(char *dst, unsigned size, const char *src)
{
    size_t len = strlen(src);
    if (size == 0) return 0;
    if (len > size - 1) len = size - 1;
    memcpy(dst, src, len);
    dst[len] = 0;
    return (unsigned)len;
}

unsigned GetPrivateProfileString(const char *section, const char *key, const char *def,
                                 char *ret, int size, const char *path)
{
    char **lines;
    int n = read_lines(path, &lines), start = n < 0 ? -1 : find_section(lines, n, section);
    int at = start < 0 ? -1 : find_key(lines, n, start, key);
    const char *value = def ? def : "";
    unsigned len;
    if (at >= 0) {
        value = strchr(lines[at], '=') + 1;
        while (isspace((unsigned char)*value)) value++;
    }
    len = copy_out(ret, size, value);
    free_lines(lines, n);
    return len;
}

int WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    char **lines;
    int n = read_lines(path, &lines), start, at, i;
    FILE *f;
    if (n < 0) n = 0;
    start = find_section(lines, n, section);
    at = start < 0 ? -1 : find_key(lines, n, start, key);
    f = fopen(path, "w");
    if (!f) {
        free_lines(lines, n);
        return 0;
    }
    if (start < 0) {
        for (i = 0; i < n; i++) fprintf(f, "%s\n", lines[i]);
        fprintf(f, "[%s]\n%s=%s\n", section, key, val);
    } else {
        /* A new key goes after the section's last non-blank line. */
        int end = start;
        char name[1024];
        for (i = start; i < n && !section_of(lines[i], name, sizeof name); i++)
            if (lines[i][0]) end = i + 1;
        for (i = 0; i < n; i++) {
            if (i == at) fprintf(f, "%s=%s\n", key, val);
            else fprintf(f, "%s\n", lines[i]);
            if (at < 0 && i == end - 1) fprintf(f, "%s=%s\n", key, val);
        }
    }
    free_lines(lines, n);
    return fclose(f) == 0;
}

/* Appends each item and its terminating zero; ends the list with a second zero. */
static int put_list(char *buf, unsigned size, char **items, int count)
{
    unsigned used = 0;
    if (size < 2) return 0;
    for (int i = 0; i < count; i++) {
        size_t len = strlen(items[i]);
        if (used + len + 2 > size) {
            buf[size - 2] = buf[size - 1] = 0;
            return (int)size - 2;
        }
        memcpy(buf + used, items[i], len + 1);
        used += (unsigned)len + 1;
    }
    buf[used] = 0;
    return (int)used;
}

/* The lines of the section as written, lines without '=' included; blank lines are left out. */
int GetPrivateProfileSection(const char *section, char *buf, unsigned size, const char *path)
{
    char **lines, **items, name[1024];
    int n = read_lines(path, &lines), start = n < 0 ? -1 : find_section(lines, n, section), count = 0, len;
    items = calloc(n > 0 ? n : 1, sizeof(char *));
    for (int i = start; start >= 0 && i < n && !section_of(lines[i], name, sizeof name); i++)
        if (lines[i][0]) items[count++] = lines[i];
    len = put_list(buf, size, items, count);
    free(items);
    free_lines(lines, n);
    return len;
}

int GetPrivateProfileSectionNames(char *buf, unsigned size, const char *path)
{
    char **lines, **items;
    int n = read_lines(path, &lines), count = 0, len;
    items = calloc(n > 0 ? n : 1, sizeof(char *));
    for (int i = 0; i < n; i++) {
        size_t l = strlen(lines[i]);
        if (l >= 2 && lines[i][0] == '[' && lines[i][l - 1] == ']') {
            lines[i][l - 1] = 0;
            items[count++] = lines[i] + 1;
        }
    }
    len = put_list(buf, size, items, count);
    free(items);
    free_lines(lines, n);
    return len;
}
