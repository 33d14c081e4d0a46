/* Stand-in for netapi32.dll: NetShareEnum at level 2 and NetApiBufferFree, answering with the shares of the
   stand-in machine file, which StandInMachine hands over through StandInClearShares and StandInAddShare. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define NERR_SUCCESS 0
#define ERROR_INVALID_LEVEL 124
#define ERROR_NOT_ENOUGH_MEMORY 8

typedef uint16_t wchar16;

/* SHARE_INFO_2 */
typedef struct {
    wchar16 *netname;
    uint32_t type;
    wchar16 *remark;
    uint32_t permissions;
    uint32_t max_uses;
    uint32_t current_uses;
    wchar16 *path;
    wchar16 *passwd;
} share_info_2;

typedef struct {
    wchar16 *name, *remark, *path;
    uint32_t type, current_uses;
} share;

static share *shares;
static size_t share_count;

static size_t length16(const wchar16 *text) {
    size_t n = 0;
    while (text && text[n]) n++;
    return n;
}

static wchar16 *copy16(const wchar16 *text) {
    if (!text) return NULL;
    size_t bytes = (length16(text) + 1) * sizeof(wchar16);
    return memcpy(malloc(bytes), text, bytes);
}

void StandInClearShares(void) {
    for (size_t i = 0; i < share_count; i++) {
        free(shares[i].name);
        free(shares[i].remark);
        free(shares[i].path);
    }
    free(shares);
    shares = NULL;
    share_count = 0;
}

void StandInAddShare(const wchar16 *name, uint32_t type, const wchar16 *remark, uint32_t current_uses,
                     const wchar16 *path) {
    shares = realloc(shares, (share_count + 1) * sizeof(share));
    shares[share_count++] = (share){copy16(name), copy16(remark), copy16(path), type, current_uses};
}

/* Places a copy of text at *cursor inside the result buffer and returns it. */
static wchar16 *place16(char **cursor, const wchar16 *text) {
    if (!text) return NULL;
    size_t bytes = (length16(text) + 1) * sizeof(wchar16);
    wchar16 *placed = memcpy(*cursor, text, bytes);
    *cursor += bytes;
    return placed;
}

/* All shares of the local machine in one buffer: the records, then their strings. */
uint32_t NetShareEnum(const wchar16 *servername, uint32_t level, uint8_t **bufptr, uint32_t prefmaxlen,
                      uint32_t *entriesread, uint32_t *totalentries, uint32_t *resume_handle) {
    (void)servername;
    (void)prefmaxlen;
    *bufptr = NULL;
    *entriesread = *totalentries = 0;
    if (level != 2) return ERROR_INVALID_LEVEL;

    size_t bytes = share_count * sizeof(share_info_2);
    for (size_t i = 0; i < share_count; i++) {
        bytes += (length16(shares[i].name) + length16(shares[i].remark) + length16(shares[i].path) + 3) * sizeof(wchar16);
    }
    if (share_count == 0) return NERR_SUCCESS;
    share_info_2 *records = calloc(1, bytes);
    if (!records) return ERROR_NOT_ENOUGH_MEMORY;

    char *cursor = (char *)(records + share_count);
    for (size_t i = 0; i < share_count; i++) {
        records[i].netname = place16(&cursor, shares[i].name);
        records[i].type = shares[i].type;
        records[i].remark = place16(&cursor, shares[i].remark);
        records[i].max_uses = UINT32_MAX;
        records[i].current_uses = shares[i].current_uses;
        records[i].path = place16(&cursor, shares[i].path);
    }
    *bufptr = (uint8_t *)records;
    *entriesread = *totalentries = (uint32_t)share_count;
    if (resume_handle) *resume_handle = 0;
    return NERR_SUCCESS;
}

uint32_t NetApiBufferFree(void *buffer) {
    free(buffer);
    return NERR_SUCCESS;
}
