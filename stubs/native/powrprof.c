/* Stand-in for powrprof.dll: GetPwrCapabilities, CallNtPowerInformation (the AC and DC system power
   policies), PowerGetActiveScheme and PowerReadFriendlyName, answering with the power data of the stand-in
   machine file, which StandInMachine hands over through StandInSetPower. */
#include <stddef.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define STATUS_SUCCESS 0u
#define STATUS_UNSUCCESSFUL 0xC0000001u
#define STATUS_INVALID_PARAMETER 0xC000000Du
#define STATUS_BUFFER_TOO_SMALL 0xC0000023u
#define SYSTEM_POWER_POLICY_AC 0
#define SYSTEM_POWER_POLICY_DC 1

typedef uint16_t wchar16;
typedef uint8_t BOOLEAN;

typedef struct { uint32_t granularity, capacity; } battery_reporting_scale;

/* SYSTEM_POWER_CAPABILITIES */
typedef struct {
    BOOLEAN PowerButtonPresent, SleepButtonPresent, LidPresent, SystemS1, SystemS2, SystemS3, SystemS4, SystemS5,
        HiberFilePresent, FullWake, VideoDimPresent, ApmPresent, UpsPresent, ThermalControl, ProcessorThrottle;
    uint8_t ProcessorMinThrottle, ProcessorMaxThrottle;
    BOOLEAN FastSystemS4, Hiberboot, WakeAlarmPresent, AoAc, DiskSpinDown;
    uint8_t HiberFileType;
    BOOLEAN AoAcConnectivitySupported;
    uint8_t spare3[6];
    BOOLEAN SystemBatteriesPresent, BatteriesAreShortTerm;
    battery_reporting_scale BatteryScale[3];
    int32_t AcOnLineWake, SoftLidWake, RtcWake, MinDeviceWakeState, DefaultLowLatencyWake;
} system_power_capabilities;

typedef struct { int32_t action; uint32_t flags, event_code; } power_action_policy;

typedef struct {
    BOOLEAN enable;
    uint8_t spare[3];
    uint32_t battery_level;
    power_action_policy power_policy;
    int32_t min_system_state;
} system_power_level;

/* SYSTEM_POWER_POLICY */
typedef struct {
    uint32_t Revision;
    power_action_policy PowerButton, SleepButton, LidClose;
    int32_t LidOpenWake;
    uint32_t Reserved;
    power_action_policy Idle;
    uint32_t IdleTimeout;
    uint8_t IdleSensitivity, DynamicThrottle, Spare2[2];
    int32_t MinSleep, MaxSleep, ReducedLatencySleep;
    uint32_t WinLogonFlags, Spare3, DozeS4Timeout, BroadcastCapacityResolution;
    system_power_level DischargePolicy[4];
    uint32_t VideoTimeout;
    BOOLEAN VideoDimDisplay;
    uint32_t VideoReserved[3];
    uint32_t SpindownTimeout;
    BOOLEAN OptimizeForPower;
    uint8_t FanThrottleTolerance, ForcedThrottle, MinThrottle;
    power_action_policy OverThrottled;
} system_power_policy;

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } guid;

#define FLAG(name) { #name, offsetof(system_power_capabilities, name) }
static const struct { const char *name; size_t offset; } capability_flags[] = {
    FLAG(PowerButtonPresent), FLAG(SleepButtonPresent), FLAG(LidPresent), FLAG(SystemS1), FLAG(SystemS2),
    FLAG(SystemS3), FLAG(SystemS4), FLAG(SystemS5), FLAG(HiberFilePresent), FLAG(FullWake), FLAG(VideoDimPresent),
    FLAG(ApmPresent), FLAG(UpsPresent), FLAG(ThermalControl), FLAG(ProcessorThrottle), FLAG(FastSystemS4),
    FLAG(Hiberboot), FLAG(WakeAlarmPresent), FLAG(AoAc), FLAG(DiskSpinDown), FLAG(AoAcConnectivitySupported),
    FLAG(SystemBatteriesPresent), FLAG(BatteriesAreShortTerm),
};

static int has_capabilities, has_policy[2];
static system_power_capabilities capabilities;
static uint32_t video_timeout[2], idle_timeout[2];
static wchar16 *scheme_name;
static uint32_t scheme_bytes; /* the name's size in bytes, with the terminating zero */
/* The GUID that PowerGetActiveScheme hands out for the one scheme the machine has. */
static guid active_scheme = {0x381b4222, 0xf694, 0x41f0, {0x96, 0x85, 0xff, 0x5b, 0xb2, 0x60, 0xdf, 0x2e}};

/* capability_names: the set flags separated by commas, or NULL where the machine reports none. */
void StandInSetPower(const char *capability_names, int32_t has_ac, uint32_t ac_video, uint32_t ac_idle,
                     int32_t has_dc, uint32_t dc_video, uint32_t dc_idle, const wchar16 *scheme) {
    memset(&capabilities, 0, sizeof capabilities);
    has_capabilities = capability_names != NULL;
    for (const char *name = capability_names; name && *name;) {
        size_t length = strcspn(name, ",");
        for (size_t i = 0; i < sizeof capability_flags / sizeof *capability_flags; i++) {
            if (strlen(capability_flags[i].name) == length && strncmp(capability_flags[i].name, name, length) == 0)
                ((uint8_t *)&capabilities)[capability_flags[i].offset] = 1;
        }
        name += length + (name[length] == ',');
    }
    has_policy[SYSTEM_POWER_POLICY_AC] = has_ac;
    video_timeout[SYSTEM_POWER_POLICY_AC] = ac_video;
    idle_timeout[SYSTEM_POWER_POLICY_AC] = ac_idle;
    has_policy[SYSTEM_POWER_POLICY_DC] = has_dc;
    video_timeout[SYSTEM_POWER_POLICY_DC] = dc_video;
    idle_timeout[SYSTEM_POWER_POLICY_DC] = dc_idle;
    free(scheme_name);
    scheme_name = NULL;
    if (scheme) {
        for (scheme_bytes = 2; scheme[scheme_bytes / 2 - 1]; scheme_bytes += 2) {}
        scheme_name = memcpy(malloc(scheme_bytes), scheme, scheme_bytes);
    }
}

BOOLEAN GetPwrCapabilities(system_power_capabilities *out) {
    if (!has_capabilities || !out) return 0;
    *out = capabilities;
    return 1;
}

uint32_t CallNtPowerInformation(int32_t level, void *input, uint32_t input_length, void *output,
                                uint32_t output_length) {
    (void)input;
    (void)input_length;
    if (level != SYSTEM_POWER_POLICY_AC && level != SYSTEM_POWER_POLICY_DC) return STATUS_INVALID_PARAMETER;
    if (!output || output_length < sizeof(system_power_policy)) return STATUS_BUFFER_TOO_SMALL;
    if (!has_policy[level]) return STATUS_UNSUCCESSFUL;
    system_power_policy policy = {0};
    policy.Revision = 1;
    policy.VideoTimeout = video_timeout[level];
    policy.IdleTimeout = idle_timeout[level];
    memcpy(output, &policy, sizeof policy);
    return STATUS_SUCCESS;
}

uint32_t PowerGetActiveScheme(void *user_root_power_key, guid **active_policy_guid) {
    (void)user_root_power_key;
    if (!scheme_name) return ERROR_FILE_NOT_FOUND;
    *active_policy_guid = malloc(sizeof(guid));
    **active_policy_guid = active_scheme;
    return ERROR_SUCCESS;
}

/* The scheme's name in UTF-16; the size is in bytes, with the terminating zero. */
uint32_t PowerReadFriendlyName(void *root_power_key, const guid *scheme_guid, const guid *sub_group,
                               const guid *power_setting, uint8_t *buffer, uint32_t *buffer_size) {
    (void)root_power_key;
    if (!buffer_size || sub_group || power_setting || !scheme_guid || !scheme_name ||
        memcmp(scheme_guid, &active_scheme, sizeof(guid)) != 0)
        return ERROR_INVALID_PARAMETER;
    uint32_t needed = scheme_bytes;
    if (!buffer) {
        *buffer_size = needed;
        return ERROR_SUCCESS;
    }
    if (*buffer_size < needed) {
        *buffer_size = needed;
        return ERROR_MORE_DATA;
    }
    memcpy(buffer, scheme_name, needed);
    *buffer_size = needed;
    return ERROR_SUCCESS;
}
