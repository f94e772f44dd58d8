/*
 * Stand-in for the USB phone box's driver library qnviccub.dll (a device, not rebuilt here).
 * Built by the program's build into the library that Mono loads for "qnviccub.dll".
 * Only the calls MailChatHelper makes, on a box of one channel: a dial answers with DialEnd,
 * RemoteHook, then RemoteHang a short while later; recording writes a real WAV file
 * (8 kHz, 16-bit mono) for the time between start and stop.
 */
#include <stdio.h>
#include <string.h>
#include <time.h>

#define EVENT_DIALEND 6
#define EVENT_REMOTEHOOK 16
#define EVENT_REMOTEHANG 17
#define RATE 8000
#define MAX_EVENTS 16
#define MAX_RECORDS 8

typedef struct { long long due_ms; int type; char data[64]; } event_t;
typedef struct { FILE *file; long long start_ms; } record_t;

static int opened;
static event_t events[MAX_EVENTS];
static int event_count;
static record_t records[MAX_RECORDS];

static long long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

static void push_event(long long due_ms, int type, const char *data)
{
    if (event_count == MAX_EVENTS) return;
    events[event_count].due_ms = due_ms;
    events[event_count].type = type;
    snprintf(events[event_count].data, sizeof events[event_count].data, "%s", data);
    event_count++;
}

static void put32(unsigned char *p, unsigned v) { p[0] = v; p[1] = v >> 8; p[2] = v >> 16; p[3] = v >> 24; }

static void write_wav_header(FILE *f, unsigned data_bytes)
{
    unsigned char h[44];
    memcpy(h, "RIFF", 4); put32(h + 4, 36 + data_bytes); memcpy(h + 8, "WAVEfmt ", 8);
    put32(h + 16, 16); h[20] = 1; h[21] = 0; h[22] = 1; h[23] = 0; /* PCM, mono */
    put32(h + 24, RATE); put32(h + 28, RATE * 2); h[32] = 2; h[33] = 0; h[34] = 16; h[35] = 0;
    memcpy(h + 36, "data", 4); put32(h + 40, data_bytes);
    fseek(f, 0, SEEK_SET);
    fwrite(h, 1, sizeof h, f);
}

int QNV_OpenDevice(unsigned type, unsigned value, const char *param)
{
    opened = 1;
    event_count = 0;
    return 1;
}

int QNV_CloseDevice(unsigned type, unsigned value)
{
    opened = 0;
    event_count = 0;
    return 1;
}

int QNV_DevInfo(short channel, unsigned info)
{
    if (!opened || channel != 0) return 0;
    if (info == 7) return 1;      /* channels */
    if (info == 9) return 0x106;  /* DLL version */
    return 0;
}

int QNV_SetDevCtrl(short channel, unsigned control, int value)
{
    if (!opened || channel != 0) return 0;
    if (control == 2 && value == 0) event_count = 0; /* hook on: the call is over */
    return 1;
}

int QNV_General(short channel, unsigned general, int value, const char *number)
{
    long long now = now_ms();
    if (!opened || channel != 0) return 0;
    if (general == 1) {           /* start a dial */
        if (number == NULL || number[0] == 0) return 0;
        push_event(now + 100, EVENT_DIALEND, number);
        push_event(now + 300, EVENT_REMOTEHOOK, number);
        push_event(now + 1500, EVENT_REMOTEHANG, number);
        return 1;
    }
    if (general == 4) {           /* stop the dial */
        event_count = 0;
        return 1;
    }
    return 0;
}

int QNV_RecordFile(short channel, unsigned op, int value, int mask, const char *path)
{
    if (!opened || channel != 0) return 0;
    if (op == 1) {                /* start: value is the format, the handle is returned */
        for (int i = 0; i < MAX_RECORDS; i++) {
            if (records[i].file == NULL) {
                records[i].file = fopen(path, "wb");
                if (records[i].file == NULL) return 0;
                write_wav_header(records[i].file, 0);
                records[i].start_ms = now_ms();
                return i + 1;
            }
        }
        return 0;
    }
    if (op == 9) {                /* stop the recording whose handle is value */
        if (value < 1 || value > MAX_RECORDS || records[value - 1].file == NULL) return 0;
        record_t *r = &records[value - 1];
        unsigned samples = (unsigned)((now_ms() - r->start_ms) * RATE / 1000);
        for (unsigned i = 0; i < samples; i++) {
            short s = (short)(((i % 20) < 10 ? 1 : -1) * 3000); /* a 400 Hz tone */
            unsigned char b[2] = { (unsigned char)s, (unsigned char)(s >> 8) };
            fwrite(b, 1, 2, r->file);
        }
        write_wav_header(r->file, samples * 2);
        fclose(r->file);
        r->file = NULL;
        return 1;
    }
    return 0;
}

int QNV_Event(short channel, unsigned op, int value, const char *param, char *out, int size)
{
    if (!opened || channel != 0 || op != 2 || event_count == 0 || events[0].due_ms > now_ms()) return 0;
    snprintf(out, size, "%d,%d,%d,%d,%s", channel, events[0].type, 0, 0, events[0].data);
    memmove(events, events + 1, (size_t)(event_count - 1) * sizeof(event_t));
    event_count--;
    return 1;
}
