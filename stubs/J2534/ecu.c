/* Stand-in ECU behind the stand-in J2534 driver (passthru.c): it sits on the driver's in-process CAN
 * bus and answers OBD requests over ISO 15765 from the data it is given, not from canned replies.
 *
 * MIDARO_J2534_ECU holds either a path to a data file or the data itself (entries split by ';').
 * It is read when the program opens the device. Entries, one "key=value" per line, '#' comments:
 *   request_id=7E0          CAN id the ECU listens on (hex)
 *   response_id=7E8         CAN id it answers from (hex)
 *   vin=...                 service 09 infotype 02 (up to 17 characters, NUL-padded)
 *   calibration_id=...      service 09 infotype 04 (up to 16 characters, NUL-padded)
 *   rpm=1726                service 01 PID 0C (encoded as rpm*4, two bytes)
 *   pid.0D=3C               any other service 01 PID: its data bytes in hex
 *   battery_mv=12600        what READ_VBATT reports
 *   respond=answer          or "negative:22" (7F <service> 22 to every request) or "none" (silence)
 * Flash memory, security access and stored DTCs (the services the program's firmware reader and
 * writer send, ISO 14229 style, and OBD services 03/04):
 *   image=/path/ecu.bin     the ECU's flash memory: a binary file, read and written back in place
 *                           (after an erase and at the end of each download)
 *   image_base=0            address of the image's first byte (hex)
 *   key.1=A1B2C3            secret of security level 1 (seed 27 01 / key 27 02): reading memory
 *   key.2=0F1E2D3C          secret of security level 2 (seed 27 03 / key 27 04): erasing and writing
 *                           A key is, per seed byte i, x = seed[i] ^ secret[i % n], rotated left by
 *                           one bit, plus i (the program's SecurityAccess computes the same).
 *   dtc_file=/path/dtcs     the stored DTCs ("P0171 P0420 ..."); service 04 empties the file
 *   fail_after_blocks=N     falls silent after N TransferData blocks (power lost during a write)
 * Services: 10 (session 01/02/03), 11 (reset), 27, 23 (read memory, format 24: 4-byte address,
 * 2-byte size), 31 01 FF00 (erase, format 44), 34/36/37 (download, format 44), 03, 04. Security
 * access needs a non-default session, erase and download the programming session (02) and level 2,
 * reading level 1 or 2; after three wrong keys security access is refused (36) until the ECU is
 * loaded again (the device reopened).
 * Unsupported services get 7F <service> 11, unknown PIDs and infotypes 7F <service> 31. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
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
    /* flash memory, security access, downloads, stored DTCs */
    char image_path[512], dtc_path[512];
    uint8_t *image;
    uint32_t image_len, image_base;
    uint8_t secret[2][16];
    int secret_len[2];
    uint8_t session, unlocked, seed_level, attempts;
    uint8_t seed[4];
    int dl_active;
    uint32_t dl_addr, dl_left;
    uint8_t dl_seq;
    int fail_after, blocks;
    int dtc_count;
    uint8_t dtcs[64][2];
} ecu;

static void reply(const uint8_t *data, uint32_t len) { isotp_send(&ecu.tp, data, len); }

static void negative(uint8_t service, uint8_t code)
{
    uint8_t r[3] = { 0x7F, service, code };
    reply(r, 3);
}

static void service01(const uint8_t *req, uint32_t len)
{
    uint8_t r[10] = { 0x41 };
    if (len != 2) { negative(0x01, 0x13); return; }
    if (!ecu.pid_len[req[1]]) { negative(0x01, 0x31); return; }
    r[1] = req[1];
    memcpy(r + 2, ecu.pid_data[req[1]], ecu.pid_len[req[1]]);
    reply(r, 2 + ecu.pid_len[req[1]]);
}

static void service09(const uint8_t *req, uint32_t len)
{
    uint8_t r[32] = { 0x49 };
    if (len != 2) { negative(0x09, 0x13); return; }
    r[1] = req[1];
    if (req[1] == 0x02 && ecu.has_vin) {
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

static uint32_t be(const uint8_t *d, int n)
{
    uint32_t v = 0;
    while (n--) v = v << 8 | *d++;
    return v;
}

/* True when [addr, addr+len) lies in the image. */
static int in_image(uint32_t addr, uint32_t len)
{
    return ecu.image && addr >= ecu.image_base && len <= ecu.image_len
        && addr - ecu.image_base <= ecu.image_len - len;
}

static void save_image(void)
{
    FILE *f = fopen(ecu.image_path, "r+b");
    if (f) { fwrite(ecu.image, 1, ecu.image_len, f); fclose(f); }
}

static void save_dtcs(void)
{
    static const char letters[] = "PCBU";
    FILE *f = fopen(ecu.dtc_path, "w");
    if (!f) return;
    for (int i = 0; i < ecu.dtc_count; i++)
        fprintf(f, "%c%04X\n", letters[ecu.dtcs[i][0] >> 6], (ecu.dtcs[i][0] & 0x3F) << 8 | ecu.dtcs[i][1]);
    fclose(f);
}

static void security_key(int level, const uint8_t *seed, uint8_t *key)
{
    for (int i = 0; i < 4; i++) {
        uint8_t x = seed[i] ^ ecu.secret[level][i % ecu.secret_len[level]];
        key[i] = (uint8_t)(((x << 1) | (x >> 7)) + i);
    }
}

static void service10(const uint8_t *req, uint32_t len)
{
    uint8_t r[6] = { 0x50, 0, 0x00, 0x32, 0x01, 0xF4 };
    if (len != 2) { negative(0x10, 0x13); return; }
    if (req[1] < 1 || req[1] > 3) { negative(0x10, 0x12); return; }
    ecu.session = req[1];
    ecu.unlocked = 0;
    ecu.seed_level = 0;
    ecu.dl_active = 0;
    r[1] = req[1];
    reply(r, 6);
}

static void service11(const uint8_t *req, uint32_t len)
{
    uint8_t r[2] = { 0x51, 0x01 };
    if (len != 2 || req[1] != 0x01) { negative(0x11, len != 2 ? 0x13 : 0x12); return; }
    ecu.session = 1;
    ecu.unlocked = 0;
    ecu.seed_level = 0;
    ecu.dl_active = 0;
    reply(r, 2);
}

static void service27(const uint8_t *req, uint32_t len)
{
    uint8_t r[6] = { 0x67, 0 };
    if (len < 2) { negative(0x27, 0x13); return; }
    uint8_t sub = req[1], level = (sub + 1) / 2; /* 01/02 level 1, 03/04 level 2 */
    r[1] = sub;
    if (level < 1 || level > 2 || !ecu.secret_len[level - 1]) { negative(0x27, 0x12); return; }
    if (ecu.session == 1) { negative(0x27, 0x22); return; }
    if (ecu.attempts >= 3) { negative(0x27, 0x36); return; }
    if (sub & 1) {
        if (len != 2) { negative(0x27, 0x13); return; }
        if (ecu.unlocked == level) { memset(r + 2, 0, 4); reply(r, 6); return; } /* already unlocked */
        for (int i = 0; i < 4; i++) ecu.seed[i] = (uint8_t)(rand() % 255 + 1);
        ecu.seed_level = level;
        memcpy(r + 2, ecu.seed, 4);
        reply(r, 6);
        return;
    }
    uint8_t key[4];
    if (ecu.seed_level != level) { negative(0x27, 0x24); return; }
    if (len != 6) { negative(0x27, 0x13); return; }
    ecu.seed_level = 0;
    security_key(level - 1, ecu.seed, key);
    if (memcmp(key, req + 2, 4)) { negative(0x27, ++ecu.attempts >= 3 ? 0x36 : 0x35); return; }
    ecu.unlocked = level;
    ecu.attempts = 0;
    reply(r, 2);
}

static void service23(const uint8_t *req, uint32_t len)
{
    static uint8_t r[ISOTP_MAX];
    if (len != 8 || req[1] != 0x24) { negative(0x23, 0x13); return; }
    if (!ecu.unlocked) { negative(0x23, 0x33); return; }
    uint32_t addr = be(req + 2, 4), size = be(req + 6, 2);
    if (!size || size > ISOTP_MAX - 1 || !in_image(addr, size)) { negative(0x23, 0x31); return; }
    r[0] = 0x63;
    memcpy(r + 1, ecu.image + (addr - ecu.image_base), size);
    reply(r, size + 1);
}

/* RoutineControl: only start (01) of routine FF00, erase memory (format 44: address, size). */
static void service31(const uint8_t *req, uint32_t len)
{
    uint8_t r[4] = { 0x71, 0x01, 0xFF, 0x00 };
    if (len < 4) { negative(0x31, 0x13); return; }
    if (req[1] != 0x01 || req[2] != 0xFF || req[3] != 0x00) { negative(0x31, 0x31); return; }
    if (len != 13 || req[4] != 0x44) { negative(0x31, 0x13); return; }
    if (ecu.session != 2 || ecu.unlocked != 2) { negative(0x31, 0x33); return; }
    uint32_t addr = be(req + 5, 4), size = be(req + 9, 4);
    if (!in_image(addr, size)) { negative(0x31, 0x31); return; }
    memset(ecu.image + (addr - ecu.image_base), 0xFF, size);
    save_image();
    reply(r, 4);
}

static void service34(const uint8_t *req, uint32_t len)
{
    uint8_t r[4] = { 0x74, 0x20, 0x04, 0x02 }; /* blocks of up to 0x402 bytes with SID and counter */
    if (len != 11 || req[2] != 0x44) { negative(0x34, 0x13); return; }
    if (ecu.session != 2 || ecu.unlocked != 2) { negative(0x34, 0x33); return; }
    uint32_t addr = be(req + 3, 4), size = be(req + 7, 4);
    if (ecu.dl_active) { negative(0x34, 0x22); return; }
    if (!size || !in_image(addr, size)) { negative(0x34, 0x70); return; }
    ecu.dl_active = 1;
    ecu.dl_addr = addr;
    ecu.dl_left = size;
    ecu.dl_seq = 1;
    reply(r, 4);
}

static void service36(const uint8_t *req, uint32_t len)
{
    uint8_t r[2] = { 0x76, 0 };
    if (!ecu.dl_active) { negative(0x36, 0x24); return; }
    if (len < 3 || len > 0x402) { negative(0x36, 0x13); return; }
    if (req[1] != ecu.dl_seq) { negative(0x36, 0x73); return; }
    if (len - 2 > ecu.dl_left) { negative(0x36, 0x71); return; }
    if (ecu.fail_after && ecu.blocks == ecu.fail_after) { ecu.mode = SILENT; return; }
    ecu.blocks++;
    memcpy(ecu.image + (ecu.dl_addr - ecu.image_base), req + 2, len - 2);
    ecu.dl_addr += len - 2;
    ecu.dl_left -= len - 2;
    r[1] = ecu.dl_seq++;
    reply(r, 2);
}

static void service37(const uint8_t *req, uint32_t len)
{
    uint8_t r[1] = { 0x77 };
    (void)req;
    if (len != 1) { negative(0x37, 0x13); return; }
    if (!ecu.dl_active || ecu.dl_left) { negative(0x37, 0x24); return; }
    ecu.dl_active = 0;
    save_image();
    reply(r, 1);
}

/* OBD service 03 on CAN: 43, the number of DTCs, two bytes each. */
static void service03(uint32_t len)
{
    uint8_t r[2 + 2 * 64] = { 0x43, (uint8_t)ecu.dtc_count };
    if (len != 1) { negative(0x03, 0x13); return; }
    memcpy(r + 2, ecu.dtcs, 2 * ecu.dtc_count);
    reply(r, 2 + 2 * ecu.dtc_count);
}

static void service04(uint32_t len)
{
    uint8_t r[1] = { 0x44 };
    if (len != 1) { negative(0x04, 0x13); return; }
    ecu.dtc_count = 0;
    if (ecu.dtc_path[0]) save_dtcs();
    reply(r, 1);
}

static void ecu_deliver(isotp_t *t, int event, const uint8_t *req, uint32_t len)
{
    (void)t;
    if (event != TP_MESSAGE || ecu.mode == SILENT) return;
    if (ecu.mode == NEGATIVE) negative(req[0], ecu.nrc);
    else if (req[0] == 0x01) service01(req, len);
    else if (req[0] == 0x09) service09(req, len);
    else if (req[0] == 0x03) service03(len);
    else if (req[0] == 0x04) service04(len);
    else if (req[0] == 0x10) service10(req, len);
    else if (req[0] == 0x11) service11(req, len);
    else if (req[0] == 0x27) service27(req, len);
    else if (req[0] == 0x23) service23(req, len);
    else if (req[0] == 0x31) service31(req, len);
    else if (req[0] == 0x34) service34(req, len);
    else if (req[0] == 0x36) service36(req, len);
    else if (req[0] == 0x37) service37(req, len);
    else negative(req[0], 0x11);
}

void ecu_on_frame(uint32_t id, const uint8_t *data, int len)
{
    if (id == ecu.request_id) {
        ecu.tp.rx_id = id;
        isotp_on_frame(&ecu.tp, data, len);
    }
}

uint32_t ecu_battery_mv(void) { return ecu.battery_mv; }

void ecu_unload(void)
{
    free(ecu.image);
    memset(&ecu, 0, sizeof ecu);
}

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

static int load_image(const char *path, char *err, int errlen)
{
    FILE *f = fopen(path, "rb");
    long size = -1;
    free(ecu.image);
    ecu.image = NULL;
    if (f && !fseek(f, 0, SEEK_END) && (size = ftell(f)) > 0 && !fseek(f, 0, SEEK_SET)
        && (ecu.image = malloc(size)) && fread(ecu.image, 1, size, f) != (size_t)size) { free(ecu.image); ecu.image = NULL; }
    if (f) fclose(f);
    if (!ecu.image) { snprintf(err, errlen, "Cannot read ECU image %s", path); return -1; }
    ecu.image_len = size;
    strcpy(ecu.image_path, path);
    return 0;
}

/* DTCs as P/C/B/U and four hex digits, split by blanks or commas. */
static int load_dtcs(const char *path, char *err, int errlen)
{
    static const char letters[] = "PCBU";
    char code[8];
    unsigned v;
    FILE *f = fopen(path, "r");
    if (!f) { snprintf(err, errlen, "Cannot read DTC file %s", path); return -1; }
    strcpy(ecu.dtc_path, path);
    ecu.dtc_count = 0;
    while (ecu.dtc_count < 64 && fscanf(f, " %7[^ \t\r\n,]%*[ \t\r\n,]", code) == 1) {
        const char *l = strchr(letters, code[0]);
        if (!l || !code[0] || strlen(code) != 5 || sscanf(code + 1, "%4x", &v) != 1 || v >> 14) {
            fclose(f);
            snprintf(err, errlen, "ECU data: bad DTC '%s'", code);
            return -1;
        }
        ecu.dtcs[ecu.dtc_count][0] = (uint8_t)((l - letters) << 6 | v >> 8);
        ecu.dtcs[ecu.dtc_count++][1] = (uint8_t)v;
    }
    fclose(f);
    return 0;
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
        int n = sscanf(key + 4, "%2x", &pid) == 1 ? hex_bytes(val, ecu.pid_data[pid], 4) : -1;
        if (n <= 0) { snprintf(err, errlen, "ECU data: bad PID entry '%s'", key); return -1; }
        ecu.pid_len[pid] = n;
    } else if (!strcmp(key, "respond") && !strcmp(val, "answer")) ecu.mode = ANSWER;
    else if (!strcmp(key, "respond") && !strcmp(val, "none")) ecu.mode = SILENT;
    else if (!strcmp(key, "respond") && !strncmp(val, "negative:", 9)) { ecu.mode = NEGATIVE; ecu.nrc = strtoul(val + 9, NULL, 16); }
    else if (!strcmp(key, "image") && strlen(val) < sizeof ecu.image_path) return load_image(val, err, errlen);
    else if (!strcmp(key, "image_base")) ecu.image_base = strtoul(val, NULL, 16);
    else if (!strncmp(key, "key.", 4) && (key[4] == '1' || key[4] == '2') && !key[5]) {
        int n = hex_bytes(val, ecu.secret[key[4] - '1'], 16);
        if (n <= 0) { snprintf(err, errlen, "ECU data: bad security key '%s'", key); return -1; }
        ecu.secret_len[key[4] - '1'] = n;
    } else if (!strcmp(key, "dtc_file") && strlen(val) < sizeof ecu.dtc_path) return load_dtcs(val, err, errlen);
    else if (!strcmp(key, "fail_after_blocks")) ecu.fail_after = atoi(val);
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
    ecu.session = 1;
    srand((unsigned)time(NULL));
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
