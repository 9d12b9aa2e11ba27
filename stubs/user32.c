/* Stand-in for the two user32.dll calls of Buring's UsbNotification, built into libuser32.dll.so
 * beside Buring.exe. RegisterDeviceNotification watches the hardware folder $STUB_DEVICES for USB
 * device files "<port>-<level>_<VID>_<PID>" that appear or go, and posts WM_DEVICECHANGE for each
 * to the window as Mono's Windows Forms posts its own messages: an X ClientMessage of the atom
 * _SWF_PostMessageAtom. UnregisterDeviceNotification stops the watch. */
#include <X11/Xlib.h>
#include <dirent.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <unistd.h>

#define WM_DEVICECHANGE 0x0219
#define DBT_DEVICEARRIVAL 0x8000
#define DBT_DEVICEREMOVECOMPLETE 0x8004
#define DBT_DEVTYP_DEVICEINTERFACE 5
#define MAX_DEVICES 64

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;
/* DEV_BROADCAST_DEVICEINTERFACE_W; the UTF-16 name follows at offset 28 */
typedef struct { int32_t size, devicetype, reserved; GUID class_guid; } BROADCAST_HEADER;

typedef struct watch {
    struct watch *next;
    Window window;
    GUID class_guid;
    volatile int running;
    pthread_t thread;
    int count;
    char seen[MAX_DEVICES][64];
} WATCH;

static WATCH *watches;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int list_devices(char names[][64])
{
    const char *folder = getenv("STUB_DEVICES");
    unsigned port, level;
    char vid[5], pid[5];
    int count = 0, end;
    struct dirent *entry;
    DIR *dir = folder ? opendir(folder) : NULL;
    if (!dir) return 0;
    while ((entry = readdir(dir)) && count < MAX_DEVICES) {
        end = 0;
        if (sscanf(entry->d_name, "%u-%u_%4[0-9A-F]_%4[0-9A-F]%n", &port, &level, vid, pid, &end) == 4
            && !entry->d_name[end] && strlen(vid) == 4 && strlen(pid) == 4)
            snprintf(names[count++], 64, "%s", entry->d_name);
    }
    closedir(dir);
    return count;
}

static int contains(char names[][64], int count, const char *name)
{
    while (count--) if (!strcmp(names[count], name)) return 1;
    return 0;
}

static void post(WATCH *w, Display *display, Atom atom, const char *device, long change)
{
    /* format 32 carries 32 bits an item, so the buffer must lie below 2 GiB; it is never freed,
     * since the window reads it later */
    static uintptr_t hint = 0x20000000;
    const GUID *g = &w->class_guid;
    unsigned port, level;
    char vid[5], pid[5], name[128];
    int i;
    XEvent event;
    BROADCAST_HEADER *buffer = mmap((void *)hint, 4096, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
    hint += 4096;
    if (buffer == MAP_FAILED) return;
    if ((uintptr_t)buffer >= 0x80000000u) { munmap(buffer, 4096); return; }
    sscanf(device, "%u-%u_%4[0-9A-F]_%4[0-9A-F]", &port, &level, vid, pid);
    snprintf(name, sizeof name, "\\\\?\\USB#VID_%s&PID_%s#%u&%u#{%08x-%04x-%04x-%02x%02x-%02x%02x%02x%02x%02x%02x}",
             vid, pid, port, level, g->data1, g->data2, g->data3, g->data4[0], g->data4[1], g->data4[2],
             g->data4[3], g->data4[4], g->data4[5], g->data4[6], g->data4[7]);
    buffer->size = sizeof *buffer + 2 * (strlen(name) + 1);
    buffer->devicetype = DBT_DEVTYP_DEVICEINTERFACE;
    buffer->class_guid = *g;
    for (i = 0; name[i]; i++) ((uint16_t *)(buffer + 1))[i] = (uint16_t)name[i];

    memset(&event, 0, sizeof event);
    event.xclient.type = ClientMessage;
    event.xclient.window = w->window;
    event.xclient.message_type = atom;
    event.xclient.format = 32;
    event.xclient.data.l[0] = (long)w->window;
    event.xclient.data.l[1] = WM_DEVICECHANGE;
    event.xclient.data.l[2] = change;
    event.xclient.data.l[3] = (long)(uintptr_t)buffer;
    XSendEvent(display, w->window, False, NoEventMask, &event);
    XFlush(display);
}

static void *watch(void *arg)
{
    WATCH *w = arg;
    char now[MAX_DEVICES][64];
    int count, i;
    Display *display = XOpenDisplay(NULL);
    Atom atom;
    if (!display) return NULL;
    atom = XInternAtom(display, "_SWF_PostMessageAtom", False);
    while (w->running) {
        usleep(500000);
        count = list_devices(now);
        for (i = 0; i < count; i++)
            if (!contains(w->seen, w->count, now[i])) post(w, display, atom, now[i], DBT_DEVICEARRIVAL);
        for (i = 0; i < w->count; i++)
            if (!contains(now, count, w->seen[i])) post(w, display, atom, w->seen[i], DBT_DEVICEREMOVECOMPLETE);
        memcpy(w->seen, now, sizeof now);
        w->count = count;
    }
    XCloseDisplay(display);
    return NULL;
}

void *RegisterDeviceNotification(void *recipient, void *filter, int flags)
{
    BROADCAST_HEADER *header = filter;
    WATCH *w;
    (void)flags;
    if (!header || header->devicetype != DBT_DEVTYP_DEVICEINTERFACE) return NULL;
    w = calloc(1, sizeof *w);
    w->window = (Window)(uintptr_t)recipient;
    w->class_guid = header->class_guid;
    w->running = 1;
    w->count = list_devices(w->seen);
    pthread_mutex_lock(&lock);
    w->next = watches;
    watches = w;
    pthread_mutex_unlock(&lock);
    pthread_create(&w->thread, NULL, watch, w);
    return w;
}

int UnregisterDeviceNotification(void *handle)
{
    WATCH **p, *w = NULL;
    pthread_mutex_lock(&lock);
    for (p = &watches; *p; p = &(*p)->next)
        if (*p == handle) { w = *p; *p = w->next; break; }
    pthread_mutex_unlock(&lock);
    if (!w) return 0;
    w->running = 0;
    pthread_join(w->thread, NULL);
    free(w);
    return 1;
}
