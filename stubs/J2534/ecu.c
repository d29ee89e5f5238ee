/* Stand-in ECU behind the stand-in J2534 driver (passthru.c): it sits on the driver's in-process CAN
 * bus and answers OBD requests over ISO 15765 from the data it is given, not from canned replies.
 *
 * MIDARO_J2534_ECU holds either a path to a data file or the data itself (entries split by ';').
 * It is read when the program opens the device. Entries, one "key=value" per line, '#' comments:
 *   request_id=7E0          CAN id the ECU listens on (hex; 7DF, functional, is heard as well)
 *   response_id=7E8         CAN id it answers from (hex)
 *   vin=...                 service 09 infotype 02 (up to 17 characters, NUL-padded)
 *   calibration_id=...      service 09 infotype 04 (up to 16 characters, NUL-padded)
 *   rpm=1726                service 01 PID 0C (encoded as rpm*4, two bytes)
 *   pid.0D=3C               any other service 01 PID: its data bytes in hex
 *   battery_mv=12600        what READ_VBATT reports
 *   respond=answer          or "negative:22" (7F <service> 22 to every request) or "none" (silence)
 * Unsupported services get 7F <service> 11, unknown PIDs and infotypes 7F <service> 31. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "j2534.h"

enum { ANSWER, NEGATIVE, SILENT };

static struct {
    uint32_t request_id, response_id, battery_mv;
    int mode;
    uint8_t nrc;
    int has_vin, has_calid;
    uint8_t vin[17], calid[16];
    int pid_len[256];
    uint8_t pid_data[256][8];
    isotp_t tp;
} ecu;

static void reply(const uint8_t *data, uint32_t len) { isotp_send(&ecu.tp, data, len); }

static void negative(uint8_t service, uint8_t code)
{
    uint8_t r[3] = { 0x7F, service, code };
    reply(r, 3);
}

/* Support bitmap for PIDs base+1..base+32 (ISO 15031 style: the top bit is base+1). */
static void bitmap(uint8_t *out, int base, const int *supported)
{
    memset(out, 0, 4);
    for (int p = base + 1; p <= base + 32 && p < 256; p++)
        if (supported[p]) out[(p - base - 1) / 8] |= 0x80 >> ((p - base - 1) % 8);
}

static void service01(const uint8_t *req, uint32_t len)
{
    uint8_t r[64] = { 0x41 };
    uint32_t n = 1;
    int supported[256];
    for (int p = 0; p < 256; p++) supported[p] = ecu.pid_len[p] > 0;
    for (int base = 0; base < 256; base += 0x20) /* a bitmap PID is supported if a later PID is */
        for (int p = base + 1; p < 256; p++) supported[base] |= ecu.pid_len[p] > 0;
    for (uint32_t i = 1; i < len && i <= 6; i++) {
        uint8_t pid = req[i];
        if (pid % 0x20 == 0 && supported[pid]) {
            r[n++] = pid;
            bitmap(r + n, pid, supported);
            n += 4;
        } else if (ecu.pid_len[pid]) {
            r[n++] = pid;
            memcpy(r + n, ecu.pid_data[pid], ecu.pid_len[pid]);
            n += ecu.pid_len[pid];
        }
    }
    if (len < 2) negative(0x01, 0x13);
    else if (n == 1) negative(0x01, 0x31);
    else reply(r, n);
}

static void service09(const uint8_t *req, uint32_t len)
{
    uint8_t r[32] = { 0x49 };
    if (len != 2) { negative(0x09, 0x13); return; }
    r[1] = req[1];
    if (req[1] == 0x00) {
        int supported[256] = { 0 };
        supported[0x02] = ecu.has_vin;
        supported[0x04] = ecu.has_calid;
        bitmap(r + 2, 0, supported);
        reply(r, 6);
    } else if (req[1] == 0x02 && ecu.has_vin) {
        r[2] = 1;
        memcpy(r + 3, ecu.vin, 17);
        reply(r, 20);
    } else if (req[1] == 0x04 && ecu.has_calid) {
        r[2] = 1;
        memcpy(r + 3, ecu.calid, 16);
        reply(r, 19);
    } else {
        negative(0x09, 0x31);
    }
}

static void ecu_deliver(isotp_t *t, int event, const uint8_t *req, uint32_t len)
{
    (void)t;
    if (event != TP_MESSAGE || ecu.mode == SILENT) return;
    if (ecu.mode == NEGATIVE) negative(req[0], ecu.nrc);
    else if (req[0] == 0x01) service01(req, len);
    else if (req[0] == 0x09) service09(req, len);
    else negative(req[0], 0x11);
}

void ecu_on_frame(uint32_t id, const uint8_t *data, int len)
{
    if (id == ecu.request_id || id == 0x7DF) {
        ecu.tp.rx_id = id;
        isotp_on_frame(&ecu.tp, data, len);
    }
}

uint32_t ecu_battery_mv(void) { return ecu.battery_mv; }

void ecu_unload(void) { memset(&ecu, 0, sizeof ecu); }

static int hex_bytes(const char *s, uint8_t *out, int max)
{
    int n = 0;
    while (*s) {
        unsigned v;
        if (n == max || sscanf(s, "%2x", &v) != 1 || !s[1]) return -1;
        out[n++] = v;
        s += 2;
    }
    return n;
}

static int entry(char *line, char *err, int errlen)
{
    char *hash = strchr(line, '#'), *eq, *key, *val, *end;
    if (hash) *hash = 0;
    key = line + strspn(line, " \t\r");
    if (!*key) return 0;
    if (!(eq = strchr(key, '='))) { snprintf(err, errlen, "ECU data: no '=' in '%s'", key); return -1; }
    *eq = 0;
    val = eq + 1 + strspn(eq + 1, " \t");
    for (end = eq; end > key && strchr(" \t", end[-1]); end--) end[-1] = 0;
    for (end = val + strlen(val); end > val && strchr(" \t\r", end[-1]); end--) end[-1] = 0;
    if (!strcmp(key, "request_id")) ecu.request_id = strtoul(val, NULL, 16);
    else if (!strcmp(key, "response_id")) ecu.response_id = strtoul(val, NULL, 16);
    else if (!strcmp(key, "battery_mv")) ecu.battery_mv = strtoul(val, NULL, 10);
    else if (!strcmp(key, "vin") && strlen(val) <= 17) { memcpy(ecu.vin, val, strlen(val)); ecu.has_vin = 1; }
    else if (!strcmp(key, "calibration_id") && strlen(val) <= 16) { memcpy(ecu.calid, val, strlen(val)); ecu.has_calid = 1; }
    else if (!strcmp(key, "rpm") && atof(val) >= 0 && atof(val) < 16384) {
        unsigned q = (unsigned)(atof(val) * 4 + 0.5);
        ecu.pid_data[0x0C][0] = q >> 8;
        ecu.pid_data[0x0C][1] = q & 0xFF;
        ecu.pid_len[0x0C] = 2;
    } else if (!strncmp(key, "pid.", 4) && strlen(key) == 6) {
        unsigned pid;
        int n = sscanf(key + 4, "%2x", &pid) == 1 && pid % 0x20 ? hex_bytes(val, ecu.pid_data[pid], 4) : -1;
        if (n <= 0) { snprintf(err, errlen, "ECU data: bad PID entry '%s'", key); return -1; }
        ecu.pid_len[pid] = n;
    } else if (!strcmp(key, "respond") && !strcmp(val, "answer")) ecu.mode = ANSWER;
    else if (!strcmp(key, "respond") && !strcmp(val, "none")) ecu.mode = SILENT;
    else if (!strcmp(key, "respond") && !strncmp(val, "negative:", 9)) { ecu.mode = NEGATIVE; ecu.nrc = strtoul(val + 9, NULL, 16); }
    else { snprintf(err, errlen, "ECU data: bad entry '%s'", key); return -1; }
    return 0;
}

int ecu_load(char *err, int errlen)
{
    const char *src = getenv("MIDARO_J2534_ECU");
    char *text = NULL;
    ecu_unload();
    ecu.request_id = 0x7E0;
    ecu.response_id = 0x7E8;
    if (!src || !*src) { snprintf(err, errlen, "MIDARO_J2534_ECU names no ECU data"); return -1; }
    if (strchr(src, '=')) {
        text = strdup(src);
    } else {
        FILE *f = fopen(src, "rb");
        long size = -1;
        if (f && !fseek(f, 0, SEEK_END) && (size = ftell(f)) >= 0 && !fseek(f, 0, SEEK_SET)
            && (text = calloc(1, size + 1)) && fread(text, 1, size, f) != (size_t)size) { free(text); text = NULL; }
        if (f) fclose(f);
        if (!text) { snprintf(err, errlen, "Cannot read ECU data file %s", src); return -1; }
    }
    int rc = 0;
    for (char *save, *line = strtok_r(text, ";\n", &save); line && !rc; line = strtok_r(NULL, ";\n", &save))
        rc = entry(line, err, errlen);
    free(text);
    ecu.tp.node = NODE_ECU;
    ecu.tp.tx_id = ecu.response_id;
    ecu.tp.pad = 1;
    ecu.tp.deliver = ecu_deliver;
    return rc;
}
