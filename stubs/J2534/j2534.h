/* Stand-in J2534 pass-thru driver (SAE J2534-1 04.04 API shape) for MidaRo on Linux: the types and
 * values the program's J2534 wrapper passes, plus the small CAN bus and ISO 15765 layer shared by the
 * driver (passthru.c) and the stand-in ECU behind it (ecu.c). Not a real adapter: no hardware. */
#ifndef MIDARO_J2534_H
#define MIDARO_J2534_H

#include <stdint.h>

#define EXPORT __attribute__((visibility("default")))

/* The API's "unsigned long" is 32 bits on Windows; the program's delegates pass uint. */
typedef struct {
    uint32_t ProtocolID;
    uint32_t RxStatus;
    uint32_t TxFlags;
    uint32_t Timestamp;
    uint32_t DataSize;
    uint32_t ExtraDataIndex;
    uint8_t Data[4128];
} PASSTHRU_MSG;

enum {
    STATUS_NOERROR = 0x00, ERR_NOT_SUPPORTED = 0x01, ERR_INVALID_CHANNEL_ID = 0x02,
    ERR_INVALID_PROTOCOL_ID = 0x03, ERR_NULL_PARAMETER = 0x04, ERR_INVALID_IOCTL_VALUE = 0x05,
    ERR_INVALID_FLAGS = 0x06, ERR_FAILED = 0x07, ERR_DEVICE_NOT_CONNECTED = 0x08, ERR_TIMEOUT = 0x09,
    ERR_INVALID_MSG = 0x0A, ERR_INVALID_TIME_INTERVAL = 0x0B, ERR_EXCEEDED_LIMIT = 0x0C,
    ERR_INVALID_MSG_ID = 0x0D, ERR_DEVICE_IN_USE = 0x0E, ERR_INVALID_IOCTL_ID = 0x0F,
    ERR_BUFFER_EMPTY = 0x10, ERR_BUFFER_FULL = 0x11, ERR_BUFFER_OVERFLOW = 0x12, ERR_PIN_INVALID = 0x13,
    ERR_CHANNEL_IN_USE = 0x14, ERR_MSG_PROTOCOL_ID = 0x15, ERR_INVALID_FILTER_ID = 0x16,
    ERR_NO_FLOW_CONTROL = 0x17, ERR_NOT_UNIQUE = 0x18, ERR_INVALID_BAUDRATE = 0x19,
    ERR_INVALID_DEVICE_ID = 0x1A
};

enum { PROTO_CAN = 5, PROTO_ISO15765 = 6 };
enum { PASS_FILTER = 1, FLOW_CONTROL_FILTER = 3 };
enum { ISO15765_FRAME_PAD = 0x40 };
enum { RX_START_OF_MESSAGE = 0x02, RX_TX_INDICATION = 0x08 };
enum { READ_VBATT = 0x03, CLEAR_RX_BUFFER = 0x08 };

/* ---- CAN bus and ISO 15765 transport (passthru.c) ---- */
#define ISOTP_MAX 4095

enum { NODE_DEVICE = 0, NODE_ECU = 1 };

typedef struct isotp isotp_t;
/* What an endpoint reports to its owner: a whole message arrived, a first frame arrived (len = the
 * length it announces), or our own message has been sent in full. */
enum { TP_MESSAGE = 0, TP_FIRST_FRAME = 1, TP_SENT = 2 };
typedef void (*isotp_deliver)(isotp_t *t, int event, const uint8_t *data, uint32_t len);

struct isotp {
    int node;            /* who sends on the bus through this endpoint */
    uint32_t tx_id;      /* CAN id of our data frames and flow control frames */
    uint32_t rx_id;      /* CAN id of the frame being handled */
    int pad;             /* pad frames to 8 bytes */
    uint8_t bs, stmin;   /* flow control we grant */
    isotp_deliver deliver;
    void *owner;
    int tx_active, tx_failed;
    uint8_t tx_buf[ISOTP_MAX];
    uint32_t tx_len, tx_pos;
    uint8_t tx_sn;
    int tx_block_left;
    int rx_active;
    uint8_t rx_buf[ISOTP_MAX];
    uint32_t rx_len, rx_pos;
    uint8_t rx_sn;
    int rx_block_left;
};

void bus_send(int node, uint32_t id, const uint8_t *data, int len);
int isotp_send(isotp_t *t, const uint8_t *data, uint32_t len);
void isotp_on_frame(isotp_t *t, const uint8_t *data, int len);

/* ---- stand-in ECU (ecu.c) ---- */
int ecu_load(char *err, int errlen);       /* reads the data named by MIDARO_J2534_ECU */
void ecu_unload(void);
void ecu_on_frame(uint32_t id, const uint8_t *data, int len);
uint32_t ecu_battery_mv(void);

#endif
