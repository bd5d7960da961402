/*
 * Stand-in for the device calls of Windows CE's coredll.dll: the waveOut sound output (device 0),
 * the notification LED driver (NLedSetDevice) and the system idle timer (SystemIdleTimerReset).
 *
 * waveOut: each buffer written with waveOutWrite plays for the time its bytes last at the rate of
 * the open format; buffers queue one after another, and a worker thread marks each header
 * WHDR_DONE once its time has passed. waveOutReset stops at once and marks every queued buffer
 * done. The volume set with waveOutSetVolume is kept and waveOutGetVolume returns it.
 * There is no loudspeaker here: when the environment variable WAVEOUT_FILE names a file, what the
 * device plays is written there as a PCM WAV with the open format. Its header's sizes are updated
 * with every buffer, so the file is valid while the device plays and after it is closed. The first
 * open in a process creates the file; a later open of the same file with the same format goes on
 * writing at its end. Only the callers' way of using the device is supported: CALLBACK_NULL
 * (callers poll WHDR_DONE).
 *
 * LEDs: the stand-in device has two notification LEDs, as Windows Mobile phones do: LED 0 is the
 * notification light and LED 1 the vibrator. There is neither here: when the environment variable
 * DEVICE_LOG names a file, each switch appends one line to it ("led 0 on", "vibrate off").
 *
 * Idle timer: there is no power manager here; the timer only notes when it was last restarted.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

typedef uint32_t MMRESULT;
typedef uint32_t DWORD;
typedef uint16_t WORD;
typedef uint32_t UINT;
typedef int BOOL;

#define MMSYSERR_NOERROR      0
#define MMSYSERR_BADDEVICEID  2
#define MMSYSERR_INVALHANDLE  5
#define MMSYSERR_NOMEM        7
#define MMSYSERR_INVALPARAM   11
#define WAVERR_BADFORMAT      32
#define WAVERR_STILLPLAYING   33
#define WAVERR_UNPREPARED     34

#define WAVE_MAPPER     ((UINT)-1)
#define WAVE_FORMAT_PCM 1
#define WAVE_DEVICES    1

#define WHDR_DONE     0x00000001
#define WHDR_PREPARED 0x00000002
#define WHDR_INQUEUE  0x00000010

#pragma pack(push, 1)
typedef struct {
    WORD  wFormatTag;
    WORD  nChannels;
    DWORD nSamplesPerSec;
    DWORD nAvgBytesPerSec;
    WORD  nBlockAlign;
    WORD  wBitsPerSample;
    WORD  cbSize;
} WAVEFORMATEX;
#pragma pack(pop)

typedef struct wavehdr_tag {
    char *lpData;
    DWORD dwBufferLength;
    DWORD dwBytesRecorded;
    uintptr_t dwUser;
    DWORD dwFlags;
    DWORD dwLoops;
    struct wavehdr_tag *lpNext;   /* the device's queue */
    uintptr_t reserved;           /* the device's clock when the buffer was written */
} WAVEHDR;

typedef struct wave_out {
    struct wave_out *next;        /* list of open devices */
    WAVEFORMATEX fmt;
    pthread_mutex_t lock;
    pthread_cond_t cond;
    WAVEHDR *head, *tail;         /* buffers written and not yet played through */
    int head_started;
    int64_t head_start;           /* when the head buffer started playing */
    int64_t end;                  /* when the last started buffer ends */
    int closing;
    int records;                  /* writes what it plays to the WAVEOUT_FILE sink */
    pthread_t thread;
} WAVEOUT;

static pthread_mutex_t devices_lock = PTHREAD_MUTEX_INITIALIZER;
static WAVEOUT *devices;
static DWORD device_volume = 0xFFFFFFFF;

/* the WAV file that receives what the device plays */
static struct {
    pthread_mutex_t lock;
    char *path;
    WAVEFORMATEX fmt;
    FILE *file;
    DWORD data_bytes;
    int users;
} sink = { PTHREAD_MUTEX_INITIALIZER };

static int64_t now_ns(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
}

static int64_t duration_ns(const WAVEOUT *wo, DWORD bytes)
{
    return (int64_t)(bytes / wo->fmt.nBlockAlign) * 1000000000 / wo->fmt.nSamplesPerSec;
}

static WAVEOUT *find_device(void *hwo)
{
    WAVEOUT *wo;
    pthread_mutex_lock(&devices_lock);
    for (wo = devices; wo != NULL && wo != hwo; wo = wo->next)
        ;
    pthread_mutex_unlock(&devices_lock);
    return wo;
}

static void put16(unsigned char *p, unsigned v) { p[0] = v; p[1] = v >> 8; }
static void put32(unsigned char *p, DWORD v) { put16(p, v & 0xFFFF); put16(p + 2, v >> 16); }

static void sink_write_sizes(void)
{
    unsigned char b[4];
    put32(b, 36 + sink.data_bytes);
    fseek(sink.file, 4, SEEK_SET);
    fwrite(b, 1, 4, sink.file);
    put32(b, sink.data_bytes);
    fseek(sink.file, 40, SEEK_SET);
    fwrite(b, 1, 4, sink.file);
}

static void sink_open(WAVEOUT *wo)
{
    const char *path = getenv("WAVEOUT_FILE");
    if (path == NULL || *path == '\0')
        return;
    pthread_mutex_lock(&sink.lock);
    int same = sink.path != NULL && strcmp(sink.path, path) == 0 &&
               memcmp(&sink.fmt, &wo->fmt, 16) == 0;
    if (sink.users > 0) {
        /* another open device writes the file: join it when it is the same file and format */
        if (same) {
            sink.users++;
            wo->records = 1;
        }
    }
    else {
        sink.file = same ? fopen(path, "r+b") : NULL;
        if (sink.file == NULL) {
            sink.file = fopen(path, "w+b");
            if (sink.file != NULL) {
                unsigned char h[44];
                memcpy(h, "RIFF", 4);
                memcpy(h + 8, "WAVEfmt ", 8);
                put32(h + 16, 16);
                put16(h + 20, wo->fmt.wFormatTag);
                put16(h + 22, wo->fmt.nChannels);
                put32(h + 24, wo->fmt.nSamplesPerSec);
                put32(h + 28, wo->fmt.nAvgBytesPerSec);
                put16(h + 32, wo->fmt.nBlockAlign);
                put16(h + 34, wo->fmt.wBitsPerSample);
                memcpy(h + 36, "data", 4);
                fwrite(h, 1, sizeof h, sink.file);
                free(sink.path);
                sink.path = strdup(path);
                sink.fmt = wo->fmt;
                sink.data_bytes = 0;
                sink_write_sizes();
                fflush(sink.file);
            }
        }
        if (sink.file != NULL) {
            sink.users = 1;
            wo->records = 1;
        }
    }
    pthread_mutex_unlock(&sink.lock);
}

static void sink_write(WAVEOUT *wo, const char *data, DWORD bytes)
{
    if (!wo->records || bytes == 0)
        return;
    pthread_mutex_lock(&sink.lock);
    fseek(sink.file, 44 + (long)sink.data_bytes, SEEK_SET);
    fwrite(data, 1, bytes, sink.file);
    sink.data_bytes += bytes;
    sink_write_sizes();
    fflush(sink.file);
    pthread_mutex_unlock(&sink.lock);
}

static void sink_close(WAVEOUT *wo)
{
    if (!wo->records)
        return;
    pthread_mutex_lock(&sink.lock);
    if (--sink.users == 0) {
        fclose(sink.file);
        sink.file = NULL;
    }
    pthread_mutex_unlock(&sink.lock);
    wo->records = 0;
}

/* takes the head buffer off the queue and hands it back to the caller; called with wo->lock held */
static void finish_head(WAVEOUT *wo)
{
    WAVEHDR *hdr = wo->head;
    wo->head = hdr->lpNext;
    if (wo->head == NULL)
        wo->tail = NULL;
    hdr->lpNext = NULL;
    wo->head_started = 0;
    __atomic_store_n(&hdr->dwFlags, (hdr->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE, __ATOMIC_RELEASE);
}

/* plays the queue: each buffer starts when the one before it ends, or when it was written if later */
static void *player(void *arg)
{
    WAVEOUT *wo = arg;
    pthread_mutex_lock(&wo->lock);
    while (!wo->closing) {
        WAVEHDR *hdr = wo->head;
        if (hdr == NULL) {
            pthread_cond_wait(&wo->cond, &wo->lock);
            continue;
        }
        if (!wo->head_started) {
            int64_t written = (int64_t)hdr->reserved;
            wo->head_start = written > wo->end ? written : wo->end;
            wo->end = wo->head_start + duration_ns(wo, hdr->dwBufferLength);
            wo->head_started = 1;
        }
        if (now_ns() < wo->end) {
            struct timespec until = { wo->end / 1000000000, wo->end % 1000000000 };
            pthread_cond_timedwait(&wo->cond, &wo->lock, &until);
            continue;
        }
        sink_write(wo, hdr->lpData, hdr->dwBufferLength);
        finish_head(wo);
    }
    pthread_mutex_unlock(&wo->lock);
    return NULL;
}

UINT waveOutGetNumDevs(void)
{
    return WAVE_DEVICES;
}

MMRESULT waveOutOpen(void **phwo, UINT uDeviceID, const WAVEFORMATEX *pwfx,
                     uintptr_t dwCallback, uintptr_t dwInstance, DWORD fdwOpen)
{
    (void)dwCallback; (void)dwInstance; (void)fdwOpen;
    if (phwo == NULL || pwfx == NULL)
        return MMSYSERR_INVALPARAM;
    if (uDeviceID >= WAVE_DEVICES && uDeviceID != WAVE_MAPPER)
        return MMSYSERR_BADDEVICEID;
    if (pwfx->wFormatTag != WAVE_FORMAT_PCM || pwfx->nChannels < 1 || pwfx->nChannels > 2 ||
        (pwfx->wBitsPerSample != 8 && pwfx->wBitsPerSample != 16) || pwfx->nSamplesPerSec == 0 ||
        pwfx->nBlockAlign != pwfx->nChannels * pwfx->wBitsPerSample / 8)
        return WAVERR_BADFORMAT;

    WAVEOUT *wo = calloc(1, sizeof *wo);
    if (wo == NULL)
        return MMSYSERR_NOMEM;
    memcpy(&wo->fmt, pwfx, 16);
    wo->fmt.cbSize = 0;
    pthread_mutex_init(&wo->lock, NULL);
    pthread_condattr_t ca;
    pthread_condattr_init(&ca);
    pthread_condattr_setclock(&ca, CLOCK_MONOTONIC);
    pthread_cond_init(&wo->cond, &ca);
    pthread_condattr_destroy(&ca);
    if (pthread_create(&wo->thread, NULL, player, wo) != 0) {
        pthread_cond_destroy(&wo->cond);
        pthread_mutex_destroy(&wo->lock);
        free(wo);
        return MMSYSERR_NOMEM;
    }
    sink_open(wo);

    pthread_mutex_lock(&devices_lock);
    wo->next = devices;
    devices = wo;
    pthread_mutex_unlock(&devices_lock);
    *phwo = wo;
    return MMSYSERR_NOERROR;
}

MMRESULT waveOutPrepareHeader(void *hwo, WAVEHDR *pwh, UINT cbwh)
{
    if (find_device(hwo) == NULL)
        return MMSYSERR_INVALHANDLE;
    if (pwh == NULL || cbwh < sizeof(WAVEHDR))
        return MMSYSERR_INVALPARAM;
    pwh->dwFlags |= WHDR_PREPARED;
    return MMSYSERR_NOERROR;
}

MMRESULT waveOutUnprepareHeader(void *hwo, WAVEHDR *pwh, UINT cbwh)
{
    WAVEOUT *wo = find_device(hwo);
    if (wo == NULL)
        return MMSYSERR_INVALHANDLE;
    if (pwh == NULL || cbwh < sizeof(WAVEHDR))
        return MMSYSERR_INVALPARAM;
    pthread_mutex_lock(&wo->lock);
    MMRESULT r = MMSYSERR_NOERROR;
    if (pwh->dwFlags & WHDR_INQUEUE)
        r = WAVERR_STILLPLAYING;
    else
        pwh->dwFlags &= ~WHDR_PREPARED;
    pthread_mutex_unlock(&wo->lock);
    return r;
}

MMRESULT waveOutWrite(void *hwo, WAVEHDR *pwh, UINT cbwh)
{
    WAVEOUT *wo = find_device(hwo);
    if (wo == NULL)
        return MMSYSERR_INVALHANDLE;
    if (pwh == NULL || cbwh < sizeof(WAVEHDR))
        return MMSYSERR_INVALPARAM;
    pthread_mutex_lock(&wo->lock);
    MMRESULT r = MMSYSERR_NOERROR;
    if (!(pwh->dwFlags & WHDR_PREPARED))
        r = WAVERR_UNPREPARED;
    else if (pwh->dwFlags & WHDR_INQUEUE)
        r = WAVERR_STILLPLAYING;
    else {
        pwh->lpNext = NULL;
        pwh->reserved = (uintptr_t)now_ns();
        __atomic_store_n(&pwh->dwFlags, (pwh->dwFlags & ~WHDR_DONE) | WHDR_INQUEUE, __ATOMIC_RELEASE);
        if (wo->tail != NULL)
            wo->tail->lpNext = pwh;
        else
            wo->head = pwh;
        wo->tail = pwh;
        pthread_cond_broadcast(&wo->cond);
    }
    pthread_mutex_unlock(&wo->lock);
    return r;
}

MMRESULT waveOutReset(void *hwo)
{
    WAVEOUT *wo = find_device(hwo);
    if (wo == NULL)
        return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&wo->lock);
    int64_t now = now_ns();
    if (wo->head != NULL && wo->head_started && now > wo->head_start) {
        /* the part of the playing buffer heard before the reset */
        int64_t frames = (now - wo->head_start) * wo->fmt.nSamplesPerSec / 1000000000;
        int64_t bytes = frames * wo->fmt.nBlockAlign;
        if (bytes > wo->head->dwBufferLength)
            bytes = wo->head->dwBufferLength;
        sink_write(wo, wo->head->lpData, (DWORD)bytes);
    }
    while (wo->head != NULL)
        finish_head(wo);
    wo->end = now;
    pthread_cond_broadcast(&wo->cond);
    pthread_mutex_unlock(&wo->lock);
    return MMSYSERR_NOERROR;
}

MMRESULT waveOutClose(void *hwo)
{
    WAVEOUT *wo = find_device(hwo);
    if (wo == NULL)
        return MMSYSERR_INVALHANDLE;
    pthread_mutex_lock(&wo->lock);
    int playing = wo->head != NULL;
    if (!playing) {
        wo->closing = 1;
        pthread_cond_broadcast(&wo->cond);
    }
    pthread_mutex_unlock(&wo->lock);
    if (playing)
        return WAVERR_STILLPLAYING;

    pthread_join(wo->thread, NULL);
    pthread_mutex_lock(&devices_lock);
    WAVEOUT **p;
    for (p = &devices; *p != wo; p = &(*p)->next)
        ;
    *p = wo->next;
    pthread_mutex_unlock(&devices_lock);
    sink_close(wo);
    pthread_cond_destroy(&wo->cond);
    pthread_mutex_destroy(&wo->lock);
    free(wo);
    return MMSYSERR_NOERROR;
}

/* the device's volume: low word left, high word right, 0xFFFF full; hwo is an open device or device 0 */
MMRESULT waveOutGetVolume(void *hwo, DWORD *pdwVolume)
{
    if ((uintptr_t)hwo >= WAVE_DEVICES && find_device(hwo) == NULL)
        return MMSYSERR_INVALHANDLE;
    if (pdwVolume == NULL)
        return MMSYSERR_INVALPARAM;
    *pdwVolume = __atomic_load_n(&device_volume, __ATOMIC_RELAXED);
    return MMSYSERR_NOERROR;
}

MMRESULT waveOutSetVolume(void *hwo, DWORD dwVolume)
{
    if ((uintptr_t)hwo >= WAVE_DEVICES && find_device(hwo) == NULL)
        return MMSYSERR_INVALHANDLE;
    __atomic_store_n(&device_volume, dwVolume, __ATOMIC_RELAXED);
    return MMSYSERR_NOERROR;
}

#define NLED_SETTINGS_INFO_ID 2
#define NLED_COUNT            2
#define NLED_VIBRATOR         1

struct NLED_SETTINGS_INFO {
    UINT LedNum;
    int  OffOnBlink;              /* 0 off, 1 on, 2 blink */
    int32_t TotalCycleTime;       /* LONG: 32 bits on Windows CE */
    int32_t OnTime;
    int32_t OffTime;
    int  MetaCycleOn;
    int  MetaCycleOff;
};

static pthread_mutex_t led_lock = PTHREAD_MUTEX_INITIALIZER;
static struct timespec idle_reset;

BOOL NLedSetDevice(UINT nDeviceId, void *pInput)
{
    static const char *const states[] = { "off", "on", "blink" };
    struct NLED_SETTINGS_INFO *info = pInput;
    if (nDeviceId != NLED_SETTINGS_INFO_ID || info == NULL || info->LedNum >= NLED_COUNT ||
        info->OffOnBlink < 0 || info->OffOnBlink > 2)
        return 0;

    pthread_mutex_lock(&led_lock);
    const char *path = getenv("DEVICE_LOG");
    if (path != NULL && *path != '\0') {
        FILE *log = fopen(path, "a");
        if (log != NULL) {
            if (info->LedNum == NLED_VIBRATOR)
                fprintf(log, "vibrate %s\n", states[info->OffOnBlink]);
            else
                fprintf(log, "led %u %s\n", info->LedNum, states[info->OffOnBlink]);
            fclose(log);
        }
    }
    pthread_mutex_unlock(&led_lock);
    return 1;
}

void SystemIdleTimerReset(void)
{
    clock_gettime(CLOCK_MONOTONIC, &idle_reset);
}
