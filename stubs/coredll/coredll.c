/*
 * Stand-in for Windows CE's coredll.dll, the core system library that the Compact Framework
 * code calls directly. Mono loads this file as libcoredll.so for DllImport("coredll.dll") and
 * DllImport("coredll") from the folder of the calling assembly.
 *
 * Each function does its job on Linux: the module name from the process's command line, device
 * contexts as libgdiplus graphics (what System.Drawing's HDC is under Mono) whose pixels come
 * from the X server, named events in POSIX shared memory that several processes share, and
 * windows as X11 windows. Strings arrive the way Mono marshals them by default: UTF-8 char*.
 * waveOut, LED, vibrator and idle-timer calls are in waveout.c beside this file.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

typedef int BOOL;
typedef uint32_t DWORD;
#define TRUE 1
#define FALSE 0

/* ---------------------------------------------------------------------------------------------
 * GetModuleFileName
 * ------------------------------------------------------------------------------------------- */

/* The full path of a file named `name` that the process has mapped (Mono maps every assembly
 * it loads, so this finds the .exe whatever the current folder is now). */
static int mapped_path_named(const char *name, char *out, size_t outsize)
{
	FILE *maps = fopen("/proc/self/maps", "r");
	char line[PATH_MAX + 128];
	size_t rlen = strlen(name);
	int found = 0;

	if (!maps)
		return 0;
	while (!found && fgets(line, sizeof line, maps)) {
		char *path = strchr(line, '/');
		size_t plen;
		if (!path)
			continue;
		plen = strcspn(path, "\n");
		path[plen] = 0;
		if (plen > rlen && path[plen - rlen - 1] == '/' && strcmp(path + plen - rlen, name) == 0
		    && plen < outsize) {
			strcpy(out, path);
			found = 1;
		}
	}
	fclose(maps);
	return found;
}

/* The running program: under Mono the process is mono and the program is the first argument
 * of its command line that ends in .exe; a native process is its own executable. */
static int program_path(char *out, size_t outsize)
{
	char cmdline[8192];
	char resolved[PATH_MAX];
	ssize_t n = 0, r;
	int fd = open("/proc/self/cmdline", O_RDONLY);
	char *arg;

	if (fd >= 0) {
		while (n < (ssize_t)sizeof cmdline - 1 && (r = read(fd, cmdline + n, sizeof cmdline - 1 - n)) > 0)
			n += r;
		close(fd);
	}
	cmdline[n] = 0;
	for (arg = cmdline; arg < cmdline + n; arg += strlen(arg) + 1) {
		size_t len = strlen(arg);
		const char *name = strrchr(arg, '/') ? strrchr(arg, '/') + 1 : arg;
		if (len < 4 || strcasecmp(arg + len - 4, ".exe") != 0)
			continue;
		if (arg[0] != '/' && mapped_path_named(name, out, outsize))
			return 1;
		if (realpath(arg, resolved) && strlen(resolved) < outsize) {
			strcpy(out, resolved);
			return 1;
		}
		break;
	}
	r = readlink("/proc/self/exe", resolved, sizeof resolved - 1);
	if (r <= 0 || (size_t)r >= outsize)
		return 0;
	resolved[r] = 0;
	strcpy(out, resolved);
	return 1;
}

/* hModule NULL: the executable of the current process. Returns the length copied (without
 * the terminating zero); a path that does not fit is cut to nSize - 1, returns nSize and sets
 * ERANGE, as Windows does with ERROR_INSUFFICIENT_BUFFER. */
DWORD GetModuleFileName(void *hModule, char *lpFilename, DWORD nSize)
{
	char path[PATH_MAX];
	size_t len;

	if (hModule != NULL || lpFilename == NULL || nSize == 0) {
		errno = EINVAL;
		return 0;
	}
	if (!program_path(path, sizeof path)) {
		errno = ENOENT;
		return 0;
	}
	len = strlen(path);
	if (len >= nSize) {
		memcpy(lpFilename, path, nSize - 1);
		lpFilename[nSize - 1] = 0;
		errno = ERANGE;
		return nSize;
	}
	memcpy(lpFilename, path, len + 1);
	return (DWORD)len;
}

/* ---------------------------------------------------------------------------------------------
 * SystemParametersInfo
 * ------------------------------------------------------------------------------------------- */

#define SPI_GETPLATFORMTYPE 257

/* SPI_GETPLATFORMTYPE: this machine has a pointer, so it is a "PocketPC" (a touch-screen
 * Windows Mobile), not a "SmartPhone". uiParam is the buffer's size in characters. */
BOOL SystemParametersInfo(DWORD uiAction, DWORD uiParam, void *pvParam, DWORD fWinIni)
{
	static const char platform[] = "PocketPC";

	if (uiAction != SPI_GETPLATFORMTYPE || pvParam == NULL) {
		errno = EINVAL;
		return FALSE;
	}
	if (uiParam < sizeof platform) {
		errno = ERANGE;
		return FALSE;
	}
	memcpy(pvParam, platform, sizeof platform);
	return TRUE;
}

/* ---------------------------------------------------------------------------------------------
 * X server connection, shared by the drawing and window calls
 * ------------------------------------------------------------------------------------------- */

static pthread_mutex_t x_lock = PTHREAD_MUTEX_INITIALIZER;
static Display *x_display;
static int x_error;
static int (*x_previous_handler)(Display *, XErrorEvent *);

/* Errors of this library's own connection are noted, not fatal; others go to the handler that
 * was set before (Mono's). */
static int x_error_handler(Display *dpy, XErrorEvent *ev)
{
	if (dpy == x_display) {
		x_error = ev->error_code;
		return 0;
	}
	return x_previous_handler ? x_previous_handler(dpy, ev) : 0;
}

/* Locks the connection (opened on $DISPLAY at first use); NULL when there is no X server. */
static Display *x_begin(void)
{
	pthread_mutex_lock(&x_lock);
	if (!x_display)
		x_display = XOpenDisplay(NULL);
	if (!x_display) {
		pthread_mutex_unlock(&x_lock);
		return NULL;
	}
	x_error = 0;
	x_previous_handler = XSetErrorHandler(x_error_handler);
	return x_display;
}

/* Waits for the server to answer, unlocks, and tells whether a request failed. */
static int x_end(void)
{
	int failed;
	XSync(x_display, False);
	XSetErrorHandler(x_previous_handler);
	failed = x_error != 0;
	pthread_mutex_unlock(&x_lock);
	return failed;
}

/* The ancestor of w that is a child of the root window (the top-level window on the screen). */
static Window x_toplevel(Display *dpy, Window w)
{
	Window root, parent, *children;
	unsigned int n;

	for (;;) {
		if (!XQueryTree(dpy, w, &root, &parent, &children, &n))
			return w;
		if (children)
			XFree(children);
		if (parent == root || parent == None)
			return w;
		w = parent;
	}
}

/* ---------------------------------------------------------------------------------------------
 * Device contexts: libgdiplus graphics
 * ------------------------------------------------------------------------------------------- */

typedef void GpGraphics;
typedef void GpImage;
typedef void GpBrush;

/* libgdiplus (System.Drawing's native half under Mono) */
extern int GdiplusStartup(uintptr_t *token, const void *input, void *output);
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, GpImage **bitmap);
extern int GdipGetImageGraphicsContext(GpImage *image, GpGraphics **graphics);
extern int GdipCreateFromHDC(void *hdc, GpGraphics **graphics);
extern int GdipDeleteGraphics(GpGraphics *graphics);
extern int GdipDisposeImage(GpImage *image);
extern int GdipDrawImageRectI(GpGraphics *graphics, GpImage *image, int x, int y, int width, int height);
extern int GdipSetCompositingMode(GpGraphics *graphics, int mode);
extern int GdipCreateSolidFill(uint32_t color, GpBrush **brush);
extern int GdipDeleteBrush(GpBrush *brush);
extern int GdipFillRectangleI(GpGraphics *graphics, GpBrush *brush, int x, int y, int width, int height);

#define GDIP_OK 0
#define GDIP_NOT_INITIALIZED 18
#define PIXEL_FORMAT_32BPP_PARGB 0xE200B
#define COMPOSITING_MODE_SOURCE_COPY 1
#define SRCCOPY 0x00CC0020

/* A DC that GetDC gave: a graphics over a one-pixel memory bitmap (it carries the screen's
 * DPI; the pixels are read from the X server when the DC is the source of a BitBlt). */
struct dc {
	GpGraphics *graphics;
	GpImage *bitmap;
	uint32_t pixel;		/* the bitmap's memory */
	uint32_t saved;		/* its pixel while dc_find_locked paints a mark */
	Window window;		/* the window it was asked for; the root window for NULL */
	struct dc *next;
};

static pthread_mutex_t dc_lock = PTHREAD_MUTEX_INITIALIZER;
static struct dc *dcs;

/* Creates the memory bitmap; starts libgdiplus first if System.Drawing has not yet done so. */
static int dc_create_bitmap(struct dc *dc)
{
	int status = GdipCreateBitmapFromScan0(1, 1, 4, PIXEL_FORMAT_32BPP_PARGB, &dc->pixel, &dc->bitmap);
	if (status == GDIP_NOT_INITIALIZED) {
		struct { uint32_t version; void *callback; BOOL no_thread; BOOL no_codecs; } input = { 1, NULL, FALSE, FALSE };
		uintptr_t token;
		if (GdiplusStartup(&token, &input, NULL) != GDIP_OK)
			return status;
		status = GdipCreateBitmapFromScan0(1, 1, 4, PIXEL_FORMAT_32BPP_PARGB, &dc->pixel, &dc->bitmap);
	}
	return status;
}

void *GetDC(void *hWnd)
{
	struct dc *dc = calloc(1, sizeof *dc);

	if (!dc) {
		errno = ENOMEM;
		return NULL;
	}
	if (dc_create_bitmap(dc) != GDIP_OK) {
		free(dc);
		errno = EIO;
		return NULL;
	}
	if (GdipGetImageGraphicsContext(dc->bitmap, &dc->graphics) != GDIP_OK) {
		GdipDisposeImage(dc->bitmap);
		free(dc);
		errno = EIO;
		return NULL;
	}
	dc->window = (Window)(uintptr_t)hWnd;
	pthread_mutex_lock(&dc_lock);
	dc->next = dcs;
	dcs = dc;
	pthread_mutex_unlock(&dc_lock);
	return dc->graphics;
}

int ReleaseDC(void *hWnd, void *hDC)
{
	struct dc **p, *dc = NULL;

	pthread_mutex_lock(&dc_lock);
	for (p = &dcs; *p; p = &(*p)->next)
		if ((*p)->graphics == hDC) {
			dc = *p;
			*p = dc->next;
			break;
		}
	pthread_mutex_unlock(&dc_lock);
	if (!dc) {
		errno = EINVAL;
		return 0;
	}
	GdipDeleteGraphics(dc->graphics);
	GdipDisposeImage(dc->bitmap);
	free(dc);
	return 1;
}

/* The DC behind hdc: GetDC's own graphics, or another graphics opened on one of GetDC's
 * bitmaps (Graphics.FromHdc(...).GetHdc() under Mono gives a new graphics over the same
 * bitmap). That one is found by painting a pixel through it and seeing which bitmap holds it. */
static struct dc *dc_find_locked(void *hdc)
{
	struct dc *dc;
	GpGraphics *probe;
	GpBrush *brush;
	uint32_t mark = 0xFF000001;
	int clash;

	for (dc = dcs; dc; dc = dc->next)
		if (dc->graphics == hdc)
			return dc;
	if (!dcs || GdipCreateFromHDC(hdc, &probe) != GDIP_OK)
		return NULL;
	do {
		clash = 0;
		for (dc = dcs; dc; dc = dc->next) {
			dc->saved = dc->pixel;
			if (dc->pixel == mark)
				clash = 1;
		}
		mark += clash;
	} while (clash);
	if (GdipCreateSolidFill(mark, &brush) == GDIP_OK) {
		GdipSetCompositingMode(probe, COMPOSITING_MODE_SOURCE_COPY);
		GdipFillRectangleI(probe, brush, 0, 0, 1, 1);
		GdipDeleteBrush(brush);
	}
	GdipDeleteGraphics(probe);
	for (dc = dcs; dc; dc = dc->next)
		if (dc->pixel == mark) {
			dc->pixel = dc->saved;
			return dc;
		}
	return NULL;
}

/* Copies the source DC's window as the X server shows it (what is on the screen there,
 * windows above it included) into the destination DC. Only SRCCOPY. As on Windows, an HDC
 * that Graphics.GetHdc() gave stays the caller's to hand back with Graphics.ReleaseHdc. */
int BitBlt(void *hdcDest, int nXDest, int nYDest, int nWidth, int nHeight,
	   void *hdcSrc, int nXSrc, int nYSrc, DWORD dwRop)
{
	struct dc *src;
	Window window, root, child;
	Display *dpy;
	XImage *image = NULL;
	XWindowAttributes root_attr;
	uint32_t *pixels;
	GpImage *bitmap;
	GpGraphics *dest;
	int x, y, sx, sy, cx0, cy0, cx1, cy1, ok = 0;

	if (dwRop != SRCCOPY || nWidth <= 0 || nHeight <= 0) {
		errno = EINVAL;
		return 0;
	}
	pthread_mutex_lock(&dc_lock);
	src = dc_find_locked(hdcSrc);
	window = src ? src->window : 0;
	pthread_mutex_unlock(&dc_lock);
	if (!src) {
		errno = EINVAL;
		return 0;
	}
	pixels = calloc((size_t)nWidth * nHeight, 4);
	if (!pixels) {
		errno = ENOMEM;
		return 0;
	}

	/* the source rectangle on the screen, cut to the screen */
	dpy = x_begin();
	if (dpy) {
		root = DefaultRootWindow(dpy);
		if (!window)
			window = root;
		XGetWindowAttributes(dpy, root, &root_attr);
		if (XTranslateCoordinates(dpy, window, root, nXSrc, nYSrc, &sx, &sy, &child)) {
			cx0 = sx < 0 ? 0 : sx;
			cy0 = sy < 0 ? 0 : sy;
			cx1 = sx + nWidth > root_attr.width ? root_attr.width : sx + nWidth;
			cy1 = sy + nHeight > root_attr.height ? root_attr.height : sy + nHeight;
			if (cx1 > cx0 && cy1 > cy0)
				image = XGetImage(dpy, root, cx0, cy0, cx1 - cx0, cy1 - cy0, AllPlanes, ZPixmap);
		}
		if (image) {
			for (y = 0; y < image->height; y++)
				for (x = 0; x < image->width; x++) {
					unsigned long p = XGetPixel(image, x, y);
					uint32_t r = image->red_mask ? (uint32_t)((p & image->red_mask) * 255 / image->red_mask) : 0;
					uint32_t g = image->green_mask ? (uint32_t)((p & image->green_mask) * 255 / image->green_mask) : 0;
					uint32_t b = image->blue_mask ? (uint32_t)((p & image->blue_mask) * 255 / image->blue_mask) : 0;
					pixels[(size_t)(cy0 - sy + y) * nWidth + (cx0 - sx + x)] = 0xFF000000 | r << 16 | g << 8 | b;
				}
			XDestroyImage(image);
			ok = 1;
		}
		if (x_end())
			ok = 0;
	}

	if (ok && GdipCreateBitmapFromScan0(nWidth, nHeight, nWidth * 4, PIXEL_FORMAT_32BPP_PARGB, pixels, &bitmap) == GDIP_OK) {
		if (GdipCreateFromHDC(hdcDest, &dest) == GDIP_OK) {
			GdipSetCompositingMode(dest, COMPOSITING_MODE_SOURCE_COPY);
			ok = GdipDrawImageRectI(dest, bitmap, nXDest, nYDest, nWidth, nHeight) == GDIP_OK;
			GdipDeleteGraphics(dest);
		} else
			ok = 0;
		GdipDisposeImage(bitmap);
	} else
		ok = 0;
	free(pixels);
	if (!ok)
		errno = EIO;
	return ok;
}

/* ---------------------------------------------------------------------------------------------
 * Windows
 * ------------------------------------------------------------------------------------------- */

/* hWnd is an X window (a Control.Handle under Mono's X11 driver): its top-level window is
 * raised and given the keyboard focus, unless the focus is in it already. */
BOOL SetForegroundWindow(void *hWnd)
{
	Window window = (Window)(uintptr_t)hWnd, top, focus;
	XWindowAttributes attr;
	Display *dpy;
	int revert;

	if (!window) {
		errno = EINVAL;
		return FALSE;
	}
	dpy = x_begin();
	if (!dpy) {
		errno = ENXIO;
		return FALSE;
	}
	top = x_toplevel(dpy, window);
	XGetInputFocus(dpy, &focus, &revert);
	if (focus == None || focus == PointerRoot || x_toplevel(dpy, focus) != top) {
		XRaiseWindow(dpy, top);
		if (XGetWindowAttributes(dpy, top, &attr) && attr.map_state == IsViewable)
			XSetInputFocus(dpy, top, RevertToParent, CurrentTime);
	}
	if (x_end()) {
		errno = EINVAL;
		return FALSE;
	}
	return TRUE;
}

/* ---------------------------------------------------------------------------------------------
 * Events
 * ------------------------------------------------------------------------------------------- */

#define EVENT_PULSE 1
#define EVENT_RESET 2
#define EVENT_SET 3
#define WAIT_OBJECT_0 0x00000000
#define WAIT_TIMEOUT 0x00000102
#define WAIT_FAILED 0xFFFFFFFF
#define INFINITE 0xFFFFFFFF
#define EVENT_HOLDERS 64

/* The event itself; for a named event it lives in shared memory that every process opening
 * the name maps, and it lasts while some process holds a handle to it, as on Windows. */
struct event {
	pthread_mutex_t lock;
	pthread_cond_t changed;
	int ready;		/* set once lock and changed are initialised */
	int gone;		/* the last handle was closed and the name removed */
	int manual;
	int signaled;
	unsigned long sets;	/* counts SET and PULSE: releases every thread waiting then */
	struct { pid_t pid; int handles; } holders[EVENT_HOLDERS];
};

struct handle {
	struct event *event;
	char *shm_name;		/* NULL for an unnamed event */
	struct handle *next;
};

static pthread_mutex_t handles_lock = PTHREAD_MUTEX_INITIALIZER;
static struct handle *handles;

static void event_init(struct event *ev)
{
	pthread_mutexattr_t ma;
	pthread_condattr_t ca;

	pthread_mutexattr_init(&ma);
	pthread_mutexattr_setpshared(&ma, PTHREAD_PROCESS_SHARED);
	pthread_mutexattr_setrobust(&ma, PTHREAD_MUTEX_ROBUST);
	pthread_mutex_init(&ev->lock, &ma);
	pthread_mutexattr_destroy(&ma);
	pthread_condattr_init(&ca);
	pthread_condattr_setpshared(&ca, PTHREAD_PROCESS_SHARED);
	pthread_condattr_setclock(&ca, CLOCK_MONOTONIC);
	pthread_cond_init(&ev->changed, &ca);
	pthread_condattr_destroy(&ca);
	__atomic_store_n(&ev->ready, 1, __ATOMIC_RELEASE);
}

static void event_lock(struct event *ev)
{
	/* a process that died holding the lock left the event itself consistent */
	if (pthread_mutex_lock(&ev->lock) == EOWNERDEAD)
		pthread_mutex_consistent(&ev->lock);
}

/* Handles held by processes that still run; holders that ended lose theirs, as a process's
 * handles close when it exits on Windows. */
static int event_live_handles(struct event *ev)
{
	int i, total = 0;

	for (i = 0; i < EVENT_HOLDERS; i++) {
		if (ev->holders[i].handles && kill(ev->holders[i].pid, 0) != 0 && errno == ESRCH)
			ev->holders[i].handles = 0;
		total += ev->holders[i].handles;
	}
	return total;
}

static void event_count_handle(struct event *ev, int delta)
{
	pid_t pid = getpid();
	int i, free_slot = -1;

	for (i = 0; i < EVENT_HOLDERS; i++) {
		if (ev->holders[i].handles && ev->holders[i].pid == pid) {
			ev->holders[i].handles += delta;
			return;
		}
		if (!ev->holders[i].handles && free_slot < 0)
			free_slot = i;
	}
	if (delta > 0 && free_slot >= 0) {
		ev->holders[free_slot].pid = pid;
		ev->holders[free_slot].handles = delta;
	}
}

/* "/coredll_ev_<name>", with the '/' that shared-memory names cannot hold replaced, and long
 * names shortened with a hash of the whole name. */
static char *event_shm_name(const char *name)
{
	char *s = malloc(NAME_MAX + 1);
	size_t i, len;
	uint64_t hash = 1469598103934665603ULL;

	if (!s)
		return NULL;
	snprintf(s, NAME_MAX + 1, "/coredll_ev_%s", name);
	for (i = 1; s[i]; i++)
		if (s[i] == '/')
			s[i] = '|';
	len = strlen("/coredll_ev_") + strlen(name);
	if (len > 200) {
		for (i = 0; name[i]; i++)
			hash = (hash ^ (unsigned char)name[i]) * 1099511628211ULL;
		snprintf(s + 180, NAME_MAX + 1 - 180, "~%016llx", (unsigned long long)hash);
	}
	return s;
}

/* Maps the named event, creating it when no process has it. */
static struct event *event_open_shared(const char *shm_name)
{
	struct event *ev;
	struct stat st;
	int fd, created = 0;

	fd = shm_open(shm_name, O_RDWR | O_CREAT | O_EXCL, 0600);
	if (fd >= 0) {
		created = 1;
		if (ftruncate(fd, sizeof *ev) != 0) {
			close(fd);
			shm_unlink(shm_name);
			return NULL;
		}
	} else if (errno == EEXIST) {
		fd = shm_open(shm_name, O_RDWR, 0600);
		if (fd < 0)
			return NULL;
		/* its creator may not have sized it yet */
		while (fstat(fd, &st) == 0 && st.st_size < (off_t)sizeof *ev)
			usleep(1000);
	} else
		return NULL;
	ev = mmap(NULL, sizeof *ev, PROT_READ | PROT_WRITE, MAP_SHARED, fd, 0);
	close(fd);
	if (ev == MAP_FAILED)
		return NULL;
	if (created)
		event_init(ev);
	else
		while (!__atomic_load_n(&ev->ready, __ATOMIC_ACQUIRE))
			usleep(1000);
	return ev;
}

/* Removes the names of events whose holders all ended without closing them (a process that
 * was killed), as Windows destroys an event with its last holder. Run once per process. */
static void event_sweep(void)
{
	DIR *dir = opendir("/dev/shm");
	struct dirent *entry;
	char shm_name[NAME_MAX + 2];

	if (!dir)
		return;
	while ((entry = readdir(dir)) != NULL) {
		struct event *ev;
		if (strncmp(entry->d_name, "coredll_ev_", 11) != 0)
			continue;
		snprintf(shm_name, sizeof shm_name, "/%s", entry->d_name);
		ev = event_open_shared(shm_name);
		if (!ev)
			continue;
		event_lock(ev);
		if (!ev->gone && event_live_handles(ev) == 0) {
			ev->gone = 1;
			shm_unlink(shm_name);
		}
		pthread_mutex_unlock(&ev->lock);
		munmap(ev, sizeof *ev);
	}
	closedir(dir);
}

static pthread_once_t event_swept = PTHREAD_ONCE_INIT;

void *CreateEvent(void *lpEventAttributes, BOOL bManualReset, BOOL bInitialState, const char *lpName)
{
	struct handle *h = calloc(1, sizeof *h);
	struct event *ev;

	if (!h) {
		errno = ENOMEM;
		return NULL;
	}
	if (lpName == NULL || !*lpName) {
		ev = calloc(1, sizeof *ev);
		if (!ev) {
			free(h);
			errno = ENOMEM;
			return NULL;
		}
		event_init(ev);
		ev->manual = bManualReset != 0;
		ev->signaled = bInitialState != 0;
		event_count_handle(ev, 1);
	} else {
		pthread_once(&event_swept, event_sweep);
		h->shm_name = event_shm_name(lpName);
		for (;;) {
			ev = h->shm_name ? event_open_shared(h->shm_name) : NULL;
			if (!ev) {
				free(h->shm_name);
				free(h);
				errno = EIO;
				return NULL;
			}
			event_lock(ev);
			if (!ev->gone)
				break;
			/* closed by its last holder meanwhile: open the name afresh */
			pthread_mutex_unlock(&ev->lock);
			munmap(ev, sizeof *ev);
		}
		if (event_live_handles(ev) == 0) {
			/* a new event (or one whose holders all ended): the caller's settings apply */
			ev->manual = bManualReset != 0;
			ev->signaled = bInitialState != 0;
		}
		event_count_handle(ev, 1);
		pthread_mutex_unlock(&ev->lock);
	}
	h->event = ev;
	pthread_mutex_lock(&handles_lock);
	h->next = handles;
	handles = h;
	pthread_mutex_unlock(&handles_lock);
	return h;
}

static struct handle *handle_find(void *hObject)
{
	struct handle *h;

	pthread_mutex_lock(&handles_lock);
	for (h = handles; h; h = h->next)
		if (h == hObject)
			break;
	pthread_mutex_unlock(&handles_lock);
	return h;
}

BOOL CloseHandle(void *hObject)
{
	struct handle **p, *h = NULL;
	struct event *ev;
	int last;

	pthread_mutex_lock(&handles_lock);
	for (p = &handles; *p; p = &(*p)->next)
		if (*p == hObject) {
			h = *p;
			*p = h->next;
			break;
		}
	pthread_mutex_unlock(&handles_lock);
	if (!h) {
		errno = EBADF;
		return FALSE;
	}
	ev = h->event;
	event_lock(ev);
	event_count_handle(ev, -1);
	last = event_live_handles(ev) == 0;
	if (last && h->shm_name) {
		ev->gone = 1;
		shm_unlink(h->shm_name);
	}
	pthread_mutex_unlock(&ev->lock);
	if (h->shm_name)
		munmap(ev, sizeof *ev);
	else if (last) {
		pthread_cond_destroy(&ev->changed);
		pthread_mutex_destroy(&ev->lock);
		free(ev);
	}
	free(h->shm_name);
	free(h);
	return TRUE;
}

/* SET signals the event until RESET; PULSE releases the threads waiting now and leaves the
 * event unsignalled. */
BOOL EventModify(void *hEvent, int func)
{
	struct handle *h = handle_find(hEvent);
	struct event *ev;

	if (!h || func < EVENT_PULSE || func > EVENT_SET) {
		errno = EINVAL;
		return FALSE;
	}
	ev = h->event;
	event_lock(ev);
	if (func == EVENT_RESET)
		ev->signaled = 0;
	else {
		ev->signaled = func == EVENT_SET;
		ev->sets++;
		pthread_cond_broadcast(&ev->changed);
	}
	pthread_mutex_unlock(&ev->lock);
	return TRUE;
}

/* Waits until the event is signalled (or a SET/PULSE came while waiting), or dwMilliseconds
 * pass (INFINITE: no limit). An auto-reset event is unsignalled again by the wait it ends. */
DWORD WaitForSingleObject(void *hHandle, DWORD dwMilliseconds)
{
	struct handle *h = handle_find(hHandle);
	struct event *ev;
	struct timespec deadline;
	unsigned long sets;
	DWORD result = WAIT_OBJECT_0;

	if (!h) {
		errno = EBADF;
		return WAIT_FAILED;
	}
	ev = h->event;
	clock_gettime(CLOCK_MONOTONIC, &deadline);
	deadline.tv_sec += dwMilliseconds / 1000;
	deadline.tv_nsec += (long)(dwMilliseconds % 1000) * 1000000L;
	if (deadline.tv_nsec >= 1000000000L) {
		deadline.tv_sec++;
		deadline.tv_nsec -= 1000000000L;
	}
	event_lock(ev);
	sets = ev->sets;
	while (!ev->signaled && ev->sets == sets) {
		int r = dwMilliseconds == INFINITE
			? pthread_cond_wait(&ev->changed, &ev->lock)
			: pthread_cond_timedwait(&ev->changed, &ev->lock, &deadline);
		if (r == EOWNERDEAD)
			pthread_mutex_consistent(&ev->lock);
		else if (r == ETIMEDOUT && !ev->signaled && ev->sets == sets) {
			result = WAIT_TIMEOUT;
			break;
		}
	}
	if (result == WAIT_OBJECT_0 && !ev->manual)
		ev->signaled = 0;
	pthread_mutex_unlock(&ev->lock);
	return result;
}

/* At exit the process's handles to named events close, as Windows closes them when a process
 * ends: the last holder removes the name. The memory stays mapped for threads still waiting. */
__attribute__((destructor)) static void close_named_events(void)
{
	struct handle *h;

	pthread_mutex_lock(&handles_lock);
	for (h = handles; h; h = h->next)
		if (h->shm_name) {
			event_lock(h->event);
			event_count_handle(h->event, -1);
			if (event_live_handles(h->event) == 0) {
				h->event->gone = 1;
				shm_unlink(h->shm_name);
			}
			pthread_mutex_unlock(&h->event->lock);
		}
	handles = NULL;
	pthread_mutex_unlock(&handles_lock);
}
