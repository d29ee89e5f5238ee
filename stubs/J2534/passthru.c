/* Stand-in J2534 pass-thru driver for MidaRo on Linux (a shared library the program loads as it would
 * a vendor's DLL). It exports the PassThru* functions the program calls (J2534-1 04.04), keeps one device
 * with CAN and ISO 15765 channels, filters and receive queues, and runs a small CAN bus in-process on
 * which the stand-in ECU (ecu.c) answers. ISO 15765 segmentation, flow control and the indications a
 * driver queues (first frame, transmit done) are done here; a write needs the flow control filter
 * the program sets. No hardware is used. */
#include <errno.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "j2534.h"

#define DEVICE_ID 1u
#define CHANNEL_BASE 0x10u
#define MAX_CHANNELS 4
#define MAX_FILTERS 10
#define QUEUE_LEN 64
#define BUS_LEN 1024

typedef struct {
    int used;
    uint32_t type;
    PASSTHRU_MSG mask, pattern, fc;
    isotp_t tp;
} filter_t;

typedef struct {
    int used;
    uint32_t protocol;
    filter_t filters[MAX_FILTERS];
    PASSTHRU_MSG *queue;
    int q_head, q_count;
} channel_t;

typedef struct { int node; uint32_t id; uint8_t data[8]; int len; } frame_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t arrived = PTHREAD_COND_INITIALIZER;
static int device_open;
static struct timespec opened_at;
static channel_t channels[MAX_CHANNELS];
static char last_error[80];
static frame_t bus[BUS_LEN];
static int bus_head, bus_count, bus_pumping;

static int fail(int code, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(last_error, sizeof last_error, fmt, ap);
    va_end(ap);
    return code;
}

static uint32_t get_id(const uint8_t *d) { return (uint32_t)d[0] << 24 | d[1] << 16 | d[2] << 8 | d[3]; }

static void put_id(uint8_t *d, uint32_t id)
{
    d[0] = id >> 24; d[1] = id >> 16; d[2] = id >> 8; d[3] = id;
}

static uint32_t timestamp_us(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (uint32_t)((now.tv_sec - opened_at.tv_sec) * 1000000LL + (now.tv_nsec - opened_at.tv_nsec) / 1000);
}

static channel_t *get_channel(uint32_t id)
{
    if (!device_open || id < CHANNEL_BASE || id >= CHANNEL_BASE + MAX_CHANNELS) return NULL;
    channel_t *ch = &channels[id - CHANNEL_BASE];
    return ch->used ? ch : NULL;
}

/* Queues a received message (or an indication) on a channel; a full queue drops it. */
static void enqueue(channel_t *ch, uint32_t rx_status, uint32_t id, const uint8_t *data, uint32_t len)
{
    if (ch->q_count == QUEUE_LEN) return;
    PASSTHRU_MSG *m = &ch->queue[(ch->q_head + ch->q_count++) % QUEUE_LEN];
    memset(m, 0, sizeof *m - sizeof m->Data);
    m->ProtocolID = ch->protocol;
    m->RxStatus = rx_status;
    m->Timestamp = timestamp_us();
    m->DataSize = 4 + len;
    put_id(m->Data, id);
    if (len) memcpy(m->Data + 4, data, len);
    pthread_cond_broadcast(&arrived);
}

static int filter_matches(const filter_t *f, const uint8_t *data, uint32_t len)
{
    if (len < f->mask.DataSize) return 0;
    for (uint32_t i = 0; i < f->mask.DataSize; i++)
        if ((data[i] & f->mask.Data[i]) != (f->pattern.Data[i] & f->mask.Data[i])) return 0;
    return 1;
}

static void channel_on_frame(channel_t *ch, uint32_t id, const uint8_t *data, int len)
{
    uint8_t msg[12];
    put_id(msg, id);
    memcpy(msg + 4, data, len);
    if (ch->protocol == PROTO_CAN) {
        for (int i = 0; i < MAX_FILTERS; i++) {
            if (ch->filters[i].used && filter_matches(&ch->filters[i], msg, 4 + len)) {
                enqueue(ch, 0, id, data, len);
                return;
            }
        }
        return;
    }
    for (int i = 0; i < MAX_FILTERS; i++) {
        filter_t *f = &ch->filters[i];
        if (f->used && f->type == FLOW_CONTROL_FILTER && filter_matches(f, msg, 4)) {
            f->tp.rx_id = id;
            isotp_on_frame(&f->tp, data, len);
            return;
        }
    }
}

/* Puts a frame on the bus. The outermost call delivers frames in order until the bus is quiet, so
 * whole exchanges (request, flow control, reply) run inside one driver call. The device's own frames
 * go to the ECU only; the ECU's frames reach every channel. */
void bus_send(int node, uint32_t id, const uint8_t *data, int len)
{
    if (bus_count == BUS_LEN) return;
    frame_t *fr = &bus[(bus_head + bus_count++) % BUS_LEN];
    fr->node = node; fr->id = id; fr->len = len;
    memcpy(fr->data, data, len);
    if (bus_pumping) return;
    bus_pumping = 1;
    while (bus_count) {
        frame_t f = bus[bus_head];
        bus_head = (bus_head + 1) % BUS_LEN;
        bus_count--;
        if (f.node == NODE_DEVICE) {
            ecu_on_frame(f.id, f.data, f.len);
        } else {
            for (int i = 0; i < MAX_CHANNELS; i++)
                if (channels[i].used) channel_on_frame(&channels[i], f.id, f.data, f.len);
        }
    }
    bus_pumping = 0;
}

static void tp_frame(isotp_t *t, uint8_t *frame, int len)
{
    if (t->pad) { memset(frame + len, 0, 8 - len); len = 8; }
    bus_send(t->node, t->tx_id, frame, len);
}

static void tp_flow_control(isotp_t *t)
{
    uint8_t fc[8] = { 0x30, t->bs, t->stmin };
    t->rx_block_left = t->bs;
    tp_frame(t, fc, 3);
}

/* Sends consecutive frames until the message is done or the receiver's block is used up. */
static void tp_send_block(isotp_t *t)
{
    while (t->tx_active) {
        uint8_t cf[8] = { 0x20 | t->tx_sn };
        uint32_t n = t->tx_len - t->tx_pos > 7 ? 7 : t->tx_len - t->tx_pos;
        memcpy(cf + 1, t->tx_buf + t->tx_pos, n);
        t->tx_pos += n;
        t->tx_sn = (t->tx_sn + 1) & 0x0F;
        if (t->tx_pos == t->tx_len) {
            t->tx_active = 0;
            t->deliver(t, TP_SENT, NULL, 0);
        }
        tp_frame(t, cf, 1 + n);
        if (t->tx_active && t->tx_block_left && --t->tx_block_left == 0) return;
    }
}

int isotp_send(isotp_t *t, const uint8_t *data, uint32_t len)
{
    uint8_t frame[8];
    if (len == 0 || len > ISOTP_MAX) return -1;
    t->tx_failed = 0;
    if (len <= 7) {
        frame[0] = len;
        memcpy(frame + 1, data, len);
        t->deliver(t, TP_SENT, NULL, 0);
        tp_frame(t, frame, 1 + len);
        return 0;
    }
    memcpy(t->tx_buf, data, len);
    t->tx_len = len;
    t->tx_pos = 6;
    t->tx_sn = 1;
    t->tx_active = 1;
    frame[0] = 0x10 | len >> 8;
    frame[1] = len & 0xFF;
    memcpy(frame + 2, data, 6);
    tp_frame(t, frame, 8);
    return 0;
}

void isotp_on_frame(isotp_t *t, const uint8_t *d, int len)
{
    if (len < 1) return;
    switch (d[0] >> 4) {
    case 0: { /* single frame */
        uint32_t n = d[0] & 0x0F;
        if (n && (int)n < len) t->deliver(t, TP_MESSAGE, d + 1, n);
        break;
    }
    case 1: { /* first frame */
        if (len < 8) break;
        t->rx_len = (d[0] & 0x0F) << 8 | d[1];
        if (t->rx_len < 8) break;
        memcpy(t->rx_buf, d + 2, 6);
        t->rx_pos = 6;
        t->rx_sn = 1;
        t->rx_active = 1;
        t->deliver(t, TP_FIRST_FRAME, NULL, t->rx_len);
        tp_flow_control(t);
        break;
    }
    case 2: { /* consecutive frame */
        if (!t->rx_active) break;
        if ((d[0] & 0x0F) != t->rx_sn) { t->rx_active = 0; break; }
        uint32_t n = t->rx_len - t->rx_pos > 7 ? 7 : t->rx_len - t->rx_pos;
        if ((int)n > len - 1) { t->rx_active = 0; break; }
        memcpy(t->rx_buf + t->rx_pos, d + 1, n);
        t->rx_pos += n;
        t->rx_sn = (t->rx_sn + 1) & 0x0F;
        if (t->rx_pos == t->rx_len) {
            t->rx_active = 0;
            t->deliver(t, TP_MESSAGE, t->rx_buf, t->rx_len);
        } else if (t->rx_block_left && --t->rx_block_left == 0) {
            tp_flow_control(t);
        }
        break;
    }
    case 3: /* flow control */
        if (!t->tx_active || len < 3) break;
        if ((d[0] & 0x0F) == 0) {
            t->tx_block_left = d[1];
            tp_send_block(t);
        } else if ((d[0] & 0x0F) == 2) {
            t->tx_active = 0;
            t->tx_failed = 1;
        }
        break;
    }
}

/* What an ISO 15765 channel's flow control filter reports: indications and whole messages. */
static void channel_deliver(isotp_t *t, int event, const uint8_t *data, uint32_t len)
{
    channel_t *ch = t->owner;
    if (event == TP_MESSAGE) enqueue(ch, 0, t->rx_id, data, len);
    else if (event == TP_FIRST_FRAME) enqueue(ch, RX_START_OF_MESSAGE, t->rx_id, NULL, 0);
    else enqueue(ch, RX_TX_INDICATION, t->tx_id, NULL, 0);
}

static void close_channel(channel_t *ch)
{
    free(ch->queue);
    memset(ch, 0, sizeof *ch);
}

EXPORT int32_t PassThruOpen(const char *name, uint32_t *deviceId)
{
    (void)name; /* NULL or any name opens the one stand-in device */
    if (!deviceId) return fail(ERR_NULL_PARAMETER, "pDeviceID is NULL");
    pthread_mutex_lock(&lock);
    int rc = STATUS_NOERROR;
    if (device_open) {
        rc = fail(ERR_DEVICE_IN_USE, "The stand-in device is already open");
    } else if (ecu_load(last_error, sizeof last_error) != 0) {
        rc = ERR_FAILED;
    } else {
        device_open = 1;
        clock_gettime(CLOCK_MONOTONIC, &opened_at);
        *deviceId = DEVICE_ID;
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

EXPORT int32_t PassThruClose(uint32_t deviceId)
{
    pthread_mutex_lock(&lock);
    int rc = STATUS_NOERROR;
    if (!device_open || deviceId != DEVICE_ID) {
        rc = fail(ERR_INVALID_DEVICE_ID, "Device %u is not open", deviceId);
    } else {
        for (int i = 0; i < MAX_CHANNELS; i++)
            if (channels[i].used) close_channel(&channels[i]);
        ecu_unload();
        device_open = 0;
        pthread_cond_broadcast(&arrived);
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

EXPORT int32_t PassThruConnect(uint32_t deviceId, uint32_t protocol, uint32_t flags, uint32_t baud, uint32_t *channelId)
{
    pthread_mutex_lock(&lock);
    int rc = STATUS_NOERROR, slot = -1;
    if (!device_open || deviceId != DEVICE_ID) rc = fail(ERR_INVALID_DEVICE_ID, "Device %u is not open", deviceId);
    else if (!channelId) rc = fail(ERR_NULL_PARAMETER, "pChannelID is NULL");
    else if (protocol != PROTO_CAN && protocol != PROTO_ISO15765) rc = fail(ERR_INVALID_PROTOCOL_ID, "Protocol %u is not supported", protocol);
    else if (flags != 0) rc = fail(ERR_INVALID_FLAGS, "Connect flags 0x%X are not supported", flags);
    else if (baud != 500000 && baud != 250000) rc = fail(ERR_INVALID_BAUDRATE, "Baud rate %u is not supported", baud);
    for (int i = 0; rc == STATUS_NOERROR && i < MAX_CHANNELS; i++) {
        if (channels[i].used && channels[i].protocol == protocol) rc = fail(ERR_CHANNEL_IN_USE, "Protocol %u is already connected", protocol);
        else if (!channels[i].used && slot < 0) slot = i;
    }
    if (rc == STATUS_NOERROR) {
        channel_t *ch = &channels[slot];
        ch->used = 1;
        ch->protocol = protocol;
        ch->queue = calloc(QUEUE_LEN, sizeof(PASSTHRU_MSG));
        *channelId = CHANNEL_BASE + slot;
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

EXPORT int32_t PassThruDisconnect(uint32_t channelId)
{
    pthread_mutex_lock(&lock);
    channel_t *ch = get_channel(channelId);
    int rc = ch ? STATUS_NOERROR : fail(ERR_INVALID_CHANNEL_ID, "Channel %u is not connected", channelId);
    if (ch) { close_channel(ch); pthread_cond_broadcast(&arrived); }
    pthread_mutex_unlock(&lock);
    return rc;
}

/* Reads up to *count messages. Timeout 0 takes what is queued (ERR_BUFFER_EMPTY if nothing); else it
 * waits up to timeout ms for *count messages and gives ERR_TIMEOUT with the number it got. */
EXPORT int32_t PassThruReadMsgs(uint32_t channelId, PASSTHRU_MSG *msgs, uint32_t *count, uint32_t timeout)
{
    if (!msgs || !count) return fail(ERR_NULL_PARAMETER, "pMsg or pNumMsgs is NULL");
    pthread_mutex_lock(&lock);
    struct timespec deadline;
    clock_gettime(CLOCK_REALTIME, &deadline);
    deadline.tv_sec += timeout / 1000;
    deadline.tv_nsec += (long)(timeout % 1000) * 1000000L;
    if (deadline.tv_nsec >= 1000000000L) { deadline.tv_sec++; deadline.tv_nsec -= 1000000000L; }
    uint32_t want = *count, got = 0;
    int rc = STATUS_NOERROR, waited_out = 0;
    for (;;) {
        channel_t *ch = get_channel(channelId);
        if (!ch) { rc = fail(ERR_INVALID_CHANNEL_ID, "Channel %u is not connected", channelId); break; }
        while (got < want && ch->q_count) {
            msgs[got++] = ch->queue[ch->q_head];
            ch->q_head = (ch->q_head + 1) % QUEUE_LEN;
            ch->q_count--;
        }
        if (got == want) break;
        if (timeout == 0) { if (!got) rc = fail(ERR_BUFFER_EMPTY, "No message received"); break; }
        if (waited_out) { rc = fail(ERR_TIMEOUT, "Read timed out after %u ms", timeout); break; }
        if (pthread_cond_timedwait(&arrived, &lock, &deadline) == ETIMEDOUT) waited_out = 1;
    }
    *count = got;
    pthread_mutex_unlock(&lock);
    return rc;
}

static int write_one(channel_t *ch, PASSTHRU_MSG *m)
{
    if (m->ProtocolID != ch->protocol) return fail(ERR_MSG_PROTOCOL_ID, "Message protocol %u on a channel of protocol %u", m->ProtocolID, ch->protocol);
    if (m->DataSize < 4 || m->DataSize > 4 + ISOTP_MAX) return fail(ERR_INVALID_MSG, "DataSize %u is out of range", m->DataSize);
    uint32_t id = get_id(m->Data), len = m->DataSize - 4;
    if (ch->protocol == PROTO_CAN) {
        if (len > 8) return fail(ERR_INVALID_MSG, "A CAN frame holds 8 bytes, not %u", len);
        bus_send(NODE_DEVICE, id, m->Data + 4, len);
        return STATUS_NOERROR;
    }
    filter_t *f = NULL;
    for (int i = 0; i < MAX_FILTERS && !f; i++)
        if (ch->filters[i].used && ch->filters[i].type == FLOW_CONTROL_FILTER && ch->filters[i].tp.tx_id == id) f = &ch->filters[i];
    if (!f) return fail(ERR_NO_FLOW_CONTROL, "No flow control filter for CAN id 0x%X", id);
    if (len == 0) return fail(ERR_INVALID_MSG, "The message has no data after the CAN id");
    f->tp.pad = (m->TxFlags & ISO15765_FRAME_PAD) != 0;
    isotp_send(&f->tp, m->Data + 4, len);
    if (f->tp.tx_active) {
        f->tp.tx_active = 0;
        return fail(ERR_TIMEOUT, "No flow control frame from the ECU");
    }
    if (f->tp.tx_failed) return fail(ERR_FAILED, "The ECU refused the message (overflow)");
    return STATUS_NOERROR;
}

EXPORT int32_t PassThruWriteMsgs(uint32_t channelId, PASSTHRU_MSG *msgs, uint32_t *count, uint32_t timeout)
{
    (void)timeout; /* the bus is in-process: a write completes or fails at once */
    if (!msgs || !count) return fail(ERR_NULL_PARAMETER, "pMsg or pNumMsgs is NULL");
    pthread_mutex_lock(&lock);
    channel_t *ch = get_channel(channelId);
    int rc = ch ? STATUS_NOERROR : fail(ERR_INVALID_CHANNEL_ID, "Channel %u is not connected", channelId);
    uint32_t sent = 0;
    while (rc == STATUS_NOERROR && sent < *count && (rc = write_one(ch, &msgs[sent])) == STATUS_NOERROR) sent++;
    *count = sent;
    pthread_mutex_unlock(&lock);
    return rc;
}

EXPORT int32_t PassThruStartMsgFilter(uint32_t channelId, uint32_t type, PASSTHRU_MSG *mask, PASSTHRU_MSG *pattern, PASSTHRU_MSG *fc, uint32_t *filterId)
{
    if (!mask || !pattern || !filterId) return fail(ERR_NULL_PARAMETER, "pMaskMsg, pPatternMsg or pFilterID is NULL");
    pthread_mutex_lock(&lock);
    channel_t *ch = get_channel(channelId);
    int rc = STATUS_NOERROR, slot = -1;
    if (!ch) rc = fail(ERR_INVALID_CHANNEL_ID, "Channel %u is not connected", channelId);
    else if (type == FLOW_CONTROL_FILTER) {
        if (ch->protocol != PROTO_ISO15765) rc = fail(ERR_INVALID_MSG, "Flow control filters are for ISO 15765 channels");
        else if (!fc) rc = fail(ERR_NULL_PARAMETER, "pFlowControlMsg is NULL");
        else if (mask->DataSize != 4 || pattern->DataSize != 4 || fc->DataSize != 4) rc = fail(ERR_INVALID_MSG, "Flow control filter messages must hold a 4-byte CAN id");
        else if (mask->ProtocolID != ch->protocol || pattern->ProtocolID != ch->protocol || fc->ProtocolID != ch->protocol) rc = fail(ERR_MSG_PROTOCOL_ID, "Filter message protocol differs from the channel");
        for (int i = 0; rc == STATUS_NOERROR && i < MAX_FILTERS; i++) {
            filter_t *f = &ch->filters[i];
            if (f->used && f->type == FLOW_CONTROL_FILTER && (get_id(f->pattern.Data) == get_id(pattern->Data) || get_id(f->fc.Data) == get_id(fc->Data)))
                rc = fail(ERR_NOT_UNIQUE, "A flow control filter for these CAN ids exists");
        }
    } else if (type == PASS_FILTER) {
        if (fc) rc = fail(ERR_INVALID_MSG, "pFlowControlMsg must be NULL for pass filters");
        else if (mask->DataSize == 0 || mask->DataSize > 12 || mask->DataSize != pattern->DataSize) rc = fail(ERR_INVALID_MSG, "Mask and pattern sizes are invalid");
        else if (mask->ProtocolID != ch->protocol || pattern->ProtocolID != ch->protocol) rc = fail(ERR_MSG_PROTOCOL_ID, "Filter message protocol differs from the channel");
    } else {
        rc = fail(ERR_FAILED, "Filter type %u is invalid", type);
    }
    for (int i = 0; rc == STATUS_NOERROR && slot < 0 && i < MAX_FILTERS; i++)
        if (!ch->filters[i].used) slot = i;
    if (rc == STATUS_NOERROR && slot < 0) rc = fail(ERR_EXCEEDED_LIMIT, "All %d filters are in use", MAX_FILTERS);
    if (rc == STATUS_NOERROR) {
        filter_t *f = &ch->filters[slot];
        memset(f, 0, sizeof *f);
        f->used = 1;
        f->type = type;
        f->mask = *mask;
        f->pattern = *pattern;
        if (fc) {
            f->fc = *fc;
            f->tp.node = NODE_DEVICE;
            f->tp.tx_id = get_id(fc->Data);
            f->tp.pad = 1;
            f->tp.deliver = channel_deliver;
            f->tp.owner = ch;
        }
        *filterId = slot;
    }
    pthread_mutex_unlock(&lock);
    return rc;
}

EXPORT int32_t PassThruReadVersion(uint32_t deviceId, char *firmware, char *dll, char *api)
{
    if (!firmware || !dll || !api) return fail(ERR_NULL_PARAMETER, "A version buffer is NULL");
    pthread_mutex_lock(&lock);
    int rc = STATUS_NOERROR;
    if (!device_open || deviceId != DEVICE_ID) rc = fail(ERR_INVALID_DEVICE_ID, "Device %u is not open", deviceId);
    else { strcpy(firmware, "stand-in"); strcpy(dll, "MidaRo stand-in 1.0"); strcpy(api, "04.04"); }
    pthread_mutex_unlock(&lock);
    return rc;
}

EXPORT int32_t PassThruGetLastError(char *description)
{
    if (!description) return ERR_NULL_PARAMETER;
    pthread_mutex_lock(&lock);
    strcpy(description, last_error);
    pthread_mutex_unlock(&lock);
    return STATUS_NOERROR;
}

EXPORT int32_t PassThruIoctl(uint32_t id, uint32_t ioctl, void *input, void *output)
{
    (void)input;
    pthread_mutex_lock(&lock);
    int rc = STATUS_NOERROR;
    if (ioctl == READ_VBATT) {
        if (!device_open || id != DEVICE_ID) rc = fail(ERR_INVALID_DEVICE_ID, "Device %u is not open", id);
        else if (!output) rc = fail(ERR_NULL_PARAMETER, "pOutput is NULL");
        else *(uint32_t *)output = ecu_battery_mv();
    } else if (ioctl == CLEAR_RX_BUFFER) {
        channel_t *ch = get_channel(id);
        if (!ch) rc = fail(ERR_INVALID_CHANNEL_ID, "Channel %u is not connected", id);
        else ch->q_count = 0;
    } else {
        rc = fail(ERR_INVALID_IOCTL_ID, "IOCTL 0x%X is not supported", ioctl);
    }
    pthread_mutex_unlock(&lock);
    return rc;
}
