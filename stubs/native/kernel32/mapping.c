/* Stand-in for the kernel32 file-mapping functions: a named mapping backed by the page file is a POSIX shared
 * memory object, shared between the processes of one machine. A machine here is a registry folder
 * (MONO_REGISTRY_PATH), so the object is /dev/shm/<hash of that folder>.<name>. As on Windows, it is created
 * zero-filled when no process holds it (each holder keeps a shared flock on it), opened as it is otherwise, and
 * removed when its last handle is closed. A mapping handle is the object's file descriptor, so CloseHandle closes
 * it (and the descriptors of kernel32/device.c). Win32 error codes are handed back through errno. */
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_PARAMETER 87
#define ERROR_ALREADY_EXISTS 183
#define PAGE_READWRITE 4

struct view { void *addr; size_t size; struct view *next; };
static struct view *views;
static pthread_mutex_t views_lock = PTHREAD_MUTEX_INITIALIZER;

void *CreateFileMapping(void *file, void *security, unsigned protect, unsigned size_high, unsigned size_low,
                        const char *name)
{
    const char *machine = getenv("MONO_REGISTRY_PATH");
    unsigned hash = 2166136261u;
    char path[256];
    off_t size = ((off_t)size_high << 32) | size_low;
    int fd, created;
    if (file != (void *)-1 || !name || !*name || protect != PAGE_READWRITE || size == 0 || strlen(name) > 240) {
        errno = ERROR_INVALID_PARAMETER;
        return NULL;
    }
    for (const char *m = machine ? machine : ""; *m; m++) hash = (hash ^ (unsigned char)*m) * 16777619u;
    for (char *p = path + snprintf(path, sizeof path, "/%08x.%s", hash, name) - strlen(name); *p; p++)
        if (*p == '/' || *p == '\\') *p = '_';
    fd = shm_open(path, O_RDWR | O_CREAT, 0600);
    if (fd < 0) {
        errno = ERROR_ACCESS_DENIED;
        return NULL;
    }
    created = flock(fd, LOCK_EX | LOCK_NB) == 0;
    if ((created && (ftruncate(fd, 0) != 0 || ftruncate(fd, size) != 0)) || flock(fd, LOCK_SH) != 0) {
        close(fd);
        errno = ERROR_NOT_ENOUGH_MEMORY;
        return NULL;
    }
    errno = created ? 0 : ERROR_ALREADY_EXISTS;
    return (void *)(long)fd;
}

void *MapViewOfFile(void *mapping, unsigned access, unsigned offset_high, unsigned offset_low, unsigned bytes)
{
    off_t offset = ((off_t)offset_high << 32) | offset_low;
    struct stat st;
    struct view *v;
    void *addr;
    if (fstat((int)(long)mapping, &st) != 0) {
        errno = ERROR_INVALID_HANDLE;
        return NULL;
    }
    if (bytes == 0) bytes = st.st_size - offset;
    if (offset + (off_t)bytes > st.st_size || !(v = malloc(sizeof *v))) {
        errno = ERROR_ACCESS_DENIED;
        return NULL;
    }
    addr = mmap(NULL, bytes, PROT_READ | PROT_WRITE, MAP_SHARED, (int)(long)mapping, offset);
    if (addr == MAP_FAILED) {
        free(v);
        errno = ERROR_ACCESS_DENIED;
        return NULL;
    }
    v->addr = addr;
    v->size = bytes;
    pthread_mutex_lock(&views_lock);
    v->next = views;
    views = v;
    pthread_mutex_unlock(&views_lock);
    return addr;
}

int UnmapViewOfFile(void *addr)
{
    struct view **p, *v = NULL;
    pthread_mutex_lock(&views_lock);
    for (p = &views; *p; p = &(*p)->next) {
        if ((*p)->addr == addr) {
            v = *p;
            *p = v->next;
            break;
        }
    }
    pthread_mutex_unlock(&views_lock);
    if (!v) {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    munmap(v->addr, v->size);
    free(v);
    return 1;
}

/* Closes a handle of any kind; the last handle of a mapping removes its object, as on Windows. */
int CloseHandle(void *handle)
{
    char link[64], path[300];
    int fd = (int)(long)handle;
    ssize_t n;
    snprintf(link, sizeof link, "/proc/self/fd/%d", fd);
    n = readlink(link, path, sizeof path - 1);
    if (n > 9 && !strncmp(path, "/dev/shm/", 9) && flock(fd, LOCK_EX | LOCK_NB) == 0) {
        path[n] = 0;
        shm_unlink(path + 8);
    }
    if (close(fd) != 0) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    return 1;
}

unsigned GetLastError(void)
{
    return errno;
}

/* Nothing to change: Mono looks for native libraries beside the assemblies. */
int SetDllDirectory(const char *path)
{
    return 1;
}
