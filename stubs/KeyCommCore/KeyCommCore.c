/*
 * Stand-in for the vendor's KeyCommCore.dll and for the chroma-key unit behind it.
 *
 * Neither the native library nor a unit can be had on this machine, so this file exports the
 * functions that src/Communication/KeyCommCore.cs imports, with the same error codes and struct
 * layouts, and simulates one unit in memory as the comments in KeyCommCore.cs describe it. No
 * network traffic is sent: discovery always finds the simulated unit at its address.
 *
 * Build (Linux): gcc -shared -fPIC -o libKeyCommCore.dll.so KeyCommCore.c
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum
{
    KCC_OK = 0,
    KCC_WRONG_ARGUMENTS,
    KCC_CANT_INITIALIZE_SOCKETS,
    KCC_CANT_CREATE_SOCKET,
    KCC_CANT_CONNECT_SOCKET,
    KCC_CANT_BIND_SOCKET,
    KCC_TIMEOUT,
    KCC_CANT_SET_SOCKET_OPT,
    KCC_CANT_SEND_DATA,
    KCC_CANT_SEND_BROADCAST_DATA,
    KCC_CANT_RECEIVE_ENOUGH_DATA,
    KCC_WRONG_COMMUNICATION_VERSION,
    KCC_WRONG_COMMAND_FORMAT,
    KCC_WRONG_BROADCAST_STREAM_STRUCTURE,
    KCC_RESPONSE_RESULT_NOT_OK,
    KCC_CANT_GET_STATUS,
    KCC_FPGA_NOT_PROGRAMMED,
    KCC_NOT_ALL_PARAMETERS_GET,
    KCC_SOCKET_ALREADY_CLOSED,
    KCC_CANT_GET_DEV_VERSION,
    KCC_CANT_OPEN_FILE,
    KCC_CANT_READ_FILE,
    KCC_INVALID_FIRMWARE_FILE,
    KCC_UPDATE_VERIFY_FAILED
};

#define TCPIP_COMMUNICATION 1
#define EVENT_ALIVE 0x00000004u

#define PARAM_COUNT 80
#define PRESET_COUNT 10
#define NAME_SIZE 64
#define MAX_CHANNELS 8
#define UNIT_PORT 18001
#define DISCOVER_VERSION 2
#define FIRMWARE_MAGIC 0x5746434Bu /* "KCFW" in file byte order */

#pragma pack(push, 1)
typedef struct { uintptr_t commChHandle; int32_t sessionHandle; } UniHandle;
typedef struct { uint32_t armVersion, fpgaVersion, niosVersion, hardwareVersion; } DeviceVersion;
typedef struct
{
    uint8_t address[4];
    int32_t port;
    uint8_t mac[6];
    uint8_t name[NAME_SIZE];
    uint32_t connected;
    DeviceVersion deviceVersion;
    int32_t discoverVersion;
} DeviceInfo;
typedef struct { DeviceInfo info; UniHandle uniHandle; } DeviceHandler;
typedef struct { UniHandle uniHandle; uint32_t eventsStatus; } DeviceFactoryHandler;
typedef struct { int32_t id; float value; } KeyParameter;
typedef struct { uint32_t ipAddr, ipMask, ipGateway; } IPConfig;
typedef struct { uint32_t format, width, height, interlace, fps; } VideoFormatDesc;
typedef struct { float r, g, b; } BackgroundColor;
typedef struct { float green_r, green_g, green_b, blue_r, blue_g, blue_b; } ReferenceColors;
typedef struct { uint16_t sec, min, hour, day, month, year; } FirmwareTime;
typedef struct { void *firmwareHeader; void *firmwareData; } FirmwareHandler;

/* Start of a firmware file: magic, versions and creation time; the payload follows. */
typedef struct { uint32_t magic; DeviceVersion version; FirmwareTime time; } FirmwareHeader;
#pragma pack(pop)

typedef struct { size_t size; uint8_t bytes[]; } FirmwarePayload;

typedef struct
{
    float params[PARAM_COUNT];
    uint8_t name[NAME_SIZE];
    uint32_t alphaMatte, matteDisplay, mirror;
} Preset;

/* Factory defaults, inside the MIN/MAX ranges of src/Communication/KeyParameter.cs. */
static const float g_defaultParams[PARAM_COUNT] =
{
    0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0,
    1.0f, 1.0f, 1.0f,       /* 12-14 low chroma maintain */
    1.0f, 1.0f, 1.0f,       /* 15-17 despill power */
    0, 0, 0,                /* 18-20 despill colour */
    1.0f, 1.0f, 1.0f,       /* 21-23 edge despill power */
    0, 0, 0,                /* 24-26 edge brightness */
    0, 0, 0,                /* 27-29 matte black */
    1.0f, 1.0f, 1.0f,       /* 30-32 matte white */
    1.0f, 1.0f, 1.0f,       /* 33-35 alpha curve */
    0.1f, 0.1f, 0.1f,       /* 36-38 key colour red */
    0.7f, 0.7f, 0.7f,       /* 39-41 key colour green */
    0.2f, 0.2f, 0.2f,       /* 42-44 key colour blue */
    0.5f,                   /* 45 edge softness */
    1.0f,                   /* 46 keying mode: chroma */
    0,
    1.0f,                   /* 48 green background */
    0,                      /* 49 post correction off */
    1.0f, 1.0f, 1.0f,       /* 50-52 ambient colour */
    1.0f, 1.0f, 1.0f,       /* 53-55 brightness, contrast, saturation */
    0,                      /* 56 ambient intensity */
    0, 0,
    0,                      /* 59 aux out selector */
    1.0f, 5.0f, 30.0f,      /* 60-62 denoise standard */
    1.0f,                   /* 63 despill fine */
    0, 100.0f, 0, 100.0f,   /* 64-67 garbage left, right, top, bottom */
    1.0f,                   /* 68 luma key black */
    0.5f, 0.1f,             /* 69-70 luma cutoff, softness */
    0.5f, 0.5f, 0.5f,       /* 71-73 luminance tolerance */
    0.5f, 0.5f, 0.5f,       /* 74-76 uv tolerance */
    1.5f, 1.5f, 1.5f        /* 77-79 colour tolerance */
};

/* The one simulated unit. */
static struct
{
    int initialized;
    uint8_t mac[6];
    uint8_t name[NAME_SIZE];
    DeviceVersion version;
    float params[PARAM_COUNT];
    IPConfig ipConfig;
    uint32_t matteDisplay, mirror;
    uint32_t cameraInput, backgroundInput;
    uint32_t alphaMatte;
    Preset presets[PRESET_COUNT];
    ReferenceColors refColors;
    BackgroundColor background;
    VideoFormatDesc cameraFormat, backgroundFormat, outputFormat;
    int answeredDiscovery;
    /* The client holding the unit; holderSession is 0 while the unit is free. */
    uintptr_t holderChannel;
    int32_t holderSession;
} g_unit;

static uintptr_t g_channels[MAX_CHANNELS];
static uintptr_t g_nextChannel = 1;
static int32_t g_nextSession = 1;

static void initUnit(void)
{
    static const uint8_t mac[6] = { 0x02, 0x00, 0x5E, 0x10, 0x00, 0x01 };
    static const VideoFormatDesc hd = { 4 /* VF_1080i50 */, 1920, 1080, 1, 50000 };
    int i;

    if (g_unit.initialized)
        return;
    g_unit.initialized = 1;
    memcpy(g_unit.mac, mac, sizeof(mac));
    strcpy((char *)g_unit.name, "Chroma Key Unit");
    g_unit.version.armVersion = 0x00020003;
    g_unit.version.fpgaVersion = 0x01020304;
    g_unit.version.niosVersion = 0x00040001;
    g_unit.version.hardwareVersion = 0x00010000;
    memcpy(g_unit.params, g_defaultParams, sizeof(g_unit.params));
    for (i = 0; i < PRESET_COUNT; i++)
    {
        memcpy(g_unit.presets[i].params, g_defaultParams, sizeof(g_defaultParams));
        snprintf((char *)g_unit.presets[i].name, NAME_SIZE, "Preset %d", i + 1);
    }
    g_unit.refColors = (ReferenceColors){ 0.1f, 0.7f, 0.2f, 0.1f, 0.2f, 0.7f };
    g_unit.background = (BackgroundColor){ 0.15f, 0.65f, 0.25f };
    g_unit.cameraFormat = hd;
    g_unit.backgroundFormat = hd;
    g_unit.outputFormat = hd;
}

static int channelOpen(uintptr_t _channel)
{
    int i;
    for (i = 0; _channel != 0 && i < MAX_CHANNELS; i++)
        if (g_channels[i] == _channel)
            return 1;
    return 0;
}

static int factoryValid(const DeviceFactoryHandler *_h)
{
    return _h != NULL && _h->uniHandle.sessionHandle != 0 && channelOpen(_h->uniHandle.commChHandle);
}

static int unitHeldBy(const DeviceHandler *_h)
{
    return _h != NULL && g_unit.holderSession != 0 &&
        g_unit.holderSession == _h->uniHandle.sessionHandle && g_unit.holderChannel == _h->uniHandle.commChHandle;
}

static void fillInfo(DeviceInfo *_info)
{
    uint32_t ip = g_unit.ipConfig.ipAddr;

    memset(_info, 0, sizeof(*_info));
    /* DHCP (no static address) answers on this machine; a static address is the first octet in
       the lowest byte. */
    if (ip == 0)
        ip = 0x0100007F;
    _info->address[0] = (uint8_t)ip;
    _info->address[1] = (uint8_t)(ip >> 8);
    _info->address[2] = (uint8_t)(ip >> 16);
    _info->address[3] = (uint8_t)(ip >> 24);
    _info->port = UNIT_PORT;
    memcpy(_info->mac, g_unit.mac, sizeof(g_unit.mac));
    memcpy(_info->name, g_unit.name, NAME_SIZE);
    _info->connected = g_unit.holderSession != 0;
    _info->deviceVersion = g_unit.version;
    _info->discoverVersion = DISCOVER_VERSION;
}

#define REQUIRE_UNIT(h) do { initUnit(); if (!unitHeldBy(h)) return KCC_WRONG_ARGUMENTS; } while (0)

void invalidateUniHandle(UniHandle *_uniHandle)
{
    if (_uniHandle != NULL)
    {
        _uniHandle->commChHandle = 0;
        _uniHandle->sessionHandle = 0;
    }
}

int isValidUniHandle(UniHandle *_uniHandle)
{
    return _uniHandle != NULL && _uniHandle->commChHandle != 0 && _uniHandle->sessionHandle != 0;
}

int communicationChannelCreate(uint32_t _communicationType, uint32_t _communicationParam, uintptr_t *_commChHandle)
{
    int i;
    (void)_communicationParam;
    if (_commChHandle == NULL || _communicationType != TCPIP_COMMUNICATION)
        return KCC_WRONG_ARGUMENTS;
    for (i = 0; i < MAX_CHANNELS; i++)
    {
        if (g_channels[i] == 0)
        {
            g_channels[i] = g_nextChannel++;
            *_commChHandle = g_channels[i];
            return KCC_OK;
        }
    }
    return KCC_CANT_CREATE_SOCKET;
}

int communicationChannelClose(uintptr_t _commChHandle)
{
    int i;
    for (i = 0; _commChHandle != 0 && i < MAX_CHANNELS; i++)
    {
        if (g_channels[i] == _commChHandle)
        {
            g_channels[i] = 0;
            if (g_unit.holderChannel == _commChHandle)
                g_unit.holderSession = 0;
            return KCC_OK;
        }
    }
    return KCC_SOCKET_ALREADY_CLOSED;
}

int deviceFactoryCreate(uintptr_t _commChHandle, DeviceFactoryHandler *_h, int _timeoutMs)
{
    (void)_timeoutMs;
    if (_h == NULL || !channelOpen(_commChHandle))
        return KCC_WRONG_ARGUMENTS;
    _h->uniHandle.commChHandle = _commChHandle;
    _h->uniHandle.sessionHandle = g_nextSession++;
    _h->eventsStatus = 0;
    return KCC_OK;
}

int deviceFactoryClose(DeviceFactoryHandler *_h)
{
    if (!factoryValid(_h))
        return KCC_WRONG_ARGUMENTS;
    invalidateUniHandle(&_h->uniHandle);
    return KCC_OK;
}

int deviceFactorySendDiscoveryPacket(DeviceFactoryHandler *_h)
{
    initUnit();
    if (!factoryValid(_h))
        return KCC_WRONG_ARGUMENTS;
    g_unit.answeredDiscovery = 1;
    return KCC_OK;
}

int deviceFactoryFindDevices(DeviceFactoryHandler *_h, DeviceInfo *_pDeviceList, uint32_t *_count)
{
    uint32_t found = 0;
    initUnit();
    if (!factoryValid(_h) || _pDeviceList == NULL || _count == NULL)
        return KCC_WRONG_ARGUMENTS;
    if (g_unit.answeredDiscovery && *_count > 0)
        fillInfo(&_pDeviceList[found++]);
    *_count = found;
    return KCC_OK;
}

/* The unit has no front panel and its signals do not change, so the only event is that the unit
   held through this factory's channel is alive. */
int checkEvents(DeviceFactoryHandler *_h, uint32_t *_events)
{
    if (!factoryValid(_h) || _events == NULL)
        return KCC_WRONG_ARGUMENTS;
    *_events = 0;
    if (g_unit.holderSession != 0 && g_unit.holderChannel == _h->uniHandle.commChHandle)
        *_events = EVENT_ALIVE;
    _h->eventsStatus = *_events;
    return *_events != 0 ? KCC_OK : KCC_TIMEOUT;
}

int connectDevice(uintptr_t _commChHandle, DeviceHandler *_h, DeviceInfo *_device)
{
    DeviceInfo unitInfo;
    initUnit();
    if (_h == NULL || _device == NULL || !channelOpen(_commChHandle))
        return KCC_WRONG_ARGUMENTS;
    fillInfo(&unitInfo);
    /* The unit is known by its MAC, or by its address when it is reached by address alone. */
    if (memcmp(_device->mac, unitInfo.mac, sizeof(unitInfo.mac)) != 0 &&
        memcmp(_device->address, unitInfo.address, sizeof(unitInfo.address)) != 0)
        return KCC_CANT_CONNECT_SOCKET;
    if (g_unit.holderSession != 0)
        return KCC_CANT_CONNECT_SOCKET;
    g_unit.holderChannel = _commChHandle;
    g_unit.holderSession = g_nextSession++;
    fillInfo(&_h->info);
    _h->uniHandle.commChHandle = _commChHandle;
    _h->uniHandle.sessionHandle = g_unit.holderSession;
    return KCC_OK;
}

int disconnectDevice(DeviceHandler *_h)
{
    if (_h == NULL || !isValidUniHandle(&_h->uniHandle))
        return KCC_WRONG_ARGUMENTS;
    if (!unitHeldBy(_h))
        return KCC_SOCKET_ALREADY_CLOSED;
    g_unit.holderSession = 0;
    invalidateUniHandle(&_h->uniHandle);
    return KCC_OK;
}

static int copyParams(KeyParameter *_pParams, int _count, const float *_source)
{
    int i, missing = 0;
    if (_pParams == NULL || _count < 0)
        return KCC_WRONG_ARGUMENTS;
    for (i = 0; i < _count; i++)
    {
        if (_pParams[i].id >= 0 && _pParams[i].id < PARAM_COUNT)
            _pParams[i].value = _source[_pParams[i].id];
        else
            missing = 1;
    }
    return missing ? KCC_NOT_ALL_PARAMETERS_GET : KCC_OK;
}

int devSetParams(DeviceHandler *_h, KeyParameter *_pParams, int _count)
{
    int i;
    REQUIRE_UNIT(_h);
    if (_pParams == NULL || _count < 0)
        return KCC_WRONG_ARGUMENTS;
    /* Unknown ids are left out, as the device does with parameters it does not have. */
    for (i = 0; i < _count; i++)
        if (_pParams[i].id >= 0 && _pParams[i].id < PARAM_COUNT)
            g_unit.params[_pParams[i].id] = _pParams[i].value;
    return KCC_OK;
}

int devGetParams(DeviceHandler *_h, KeyParameter *_pParams, int _count)
{
    REQUIRE_UNIT(_h);
    return copyParams(_pParams, _count, g_unit.params);
}

int devGetDefParams(DeviceHandler *_h, KeyParameter *_pParams, int _count)
{
    REQUIRE_UNIT(_h);
    return copyParams(_pParams, _count, g_defaultParams);
}

int devSendKeepAlive(DeviceHandler *_h)
{
    REQUIRE_UNIT(_h);
    return KCC_OK;
}

int devGetStatus(DeviceHandler *_h)
{
    REQUIRE_UNIT(_h);
    return KCC_OK;
}

int devGetVersion(DeviceHandler *_h, DeviceVersion *_version)
{
    REQUIRE_UNIT(_h);
    if (_version == NULL)
        return KCC_WRONG_ARGUMENTS;
    *_version = g_unit.version;
    return KCC_OK;
}

int devFpgaConfig(DeviceHandler *_h, const uint8_t *_pConfigData, uint32_t _configSize)
{
    REQUIRE_UNIT(_h);
    if (_pConfigData == NULL || _configSize == 0)
        return KCC_WRONG_ARGUMENTS;
    return KCC_OK;
}

int devSetName(DeviceHandler *_h, const uint8_t *_pName, uint32_t _nameSize)
{
    REQUIRE_UNIT(_h);
    if (_pName == NULL)
        return KCC_WRONG_ARGUMENTS;
    memset(g_unit.name, 0, NAME_SIZE);
    memcpy(g_unit.name, _pName, _nameSize < NAME_SIZE ? _nameSize : NAME_SIZE);
    return KCC_OK;
}

int devGetIPConfig(DeviceHandler *_h, IPConfig *_pIPConfig)
{
    REQUIRE_UNIT(_h);
    if (_pIPConfig == NULL)
        return KCC_WRONG_ARGUMENTS;
    *_pIPConfig = g_unit.ipConfig;
    return KCC_OK;
}

int devSetIPConfig(DeviceHandler *_h, IPConfig *_pIPConfig)
{
    REQUIRE_UNIT(_h);
    if (_pIPConfig == NULL)
        return KCC_WRONG_ARGUMENTS;
    g_unit.ipConfig = *_pIPConfig;
    return KCC_OK;
}

int devSetOutputConfig(DeviceHandler *_h, uint32_t _mode, uint32_t _enableMirror)
{
    REQUIRE_UNIT(_h);
    if (_mode > 2)
        return KCC_WRONG_ARGUMENTS;
    g_unit.matteDisplay = _mode;
    g_unit.mirror = _enableMirror != 0;
    return KCC_OK;
}

int devGetOutputConfig(DeviceHandler *_h, uint32_t *_pMode, uint32_t *_pMirrorEnabled)
{
    REQUIRE_UNIT(_h);
    if (_pMode == NULL || _pMirrorEnabled == NULL)
        return KCC_WRONG_ARGUMENTS;
    *_pMode = g_unit.matteDisplay;
    *_pMirrorEnabled = g_unit.mirror;
    return KCC_OK;
}

int devSetInputConfig(DeviceHandler *_h, uint32_t _cameraInputType, uint32_t _backgroundInputType)
{
    REQUIRE_UNIT(_h);
    if (_cameraInputType > 2 || _backgroundInputType > 2)
        return KCC_WRONG_ARGUMENTS;
    g_unit.cameraInput = _cameraInputType;
    g_unit.backgroundInput = _backgroundInputType;
    return KCC_OK;
}

int devGetInputConfig(DeviceHandler *_h, uint32_t *_cameraInputType, uint32_t *_backgroundInputType)
{
    REQUIRE_UNIT(_h);
    if (_cameraInputType == NULL || _backgroundInputType == NULL)
        return KCC_WRONG_ARGUMENTS;
    *_cameraInputType = g_unit.cameraInput;
    *_backgroundInputType = g_unit.backgroundInput;
    return KCC_OK;
}

int devSetAlphaMatte(DeviceHandler *_h, uint32_t _enable)
{
    REQUIRE_UNIT(_h);
    g_unit.alphaMatte = _enable != 0;
    return KCC_OK;
}

int devGetAlphaMatte(DeviceHandler *_h, uint32_t *_pEnabled)
{
    REQUIRE_UNIT(_h);
    if (_pEnabled == NULL)
        return KCC_WRONG_ARGUMENTS;
    *_pEnabled = g_unit.alphaMatte;
    return KCC_OK;
}

int devGetVideoFormats(DeviceHandler *_h, VideoFormatDesc *_pCameraFormat, VideoFormatDesc *_pBackgroundFormat, VideoFormatDesc *_pOutputFormat)
{
    REQUIRE_UNIT(_h);
    if (_pCameraFormat == NULL || _pBackgroundFormat == NULL || _pOutputFormat == NULL)
        return KCC_WRONG_ARGUMENTS;
    *_pCameraFormat = g_unit.cameraFormat;
    *_pBackgroundFormat = g_unit.backgroundFormat;
    *_pOutputFormat = g_unit.outputFormat;
    return KCC_OK;
}

/* A preset holds the parameters, the alpha matte and the output configuration. */
int devLoadPreset(DeviceHandler *_h, uint32_t _idx)
{
    Preset *p;
    REQUIRE_UNIT(_h);
    if (_idx >= PRESET_COUNT)
        return KCC_WRONG_ARGUMENTS;
    p = &g_unit.presets[_idx];
    memcpy(g_unit.params, p->params, sizeof(g_unit.params));
    g_unit.alphaMatte = p->alphaMatte;
    g_unit.matteDisplay = p->matteDisplay;
    g_unit.mirror = p->mirror;
    return KCC_OK;
}

int devSavePreset(DeviceHandler *_h, uint32_t _idx, const uint8_t *_pName, uint32_t _nameSize)
{
    Preset *p;
    REQUIRE_UNIT(_h);
    if (_idx >= PRESET_COUNT || _pName == NULL)
        return KCC_WRONG_ARGUMENTS;
    p = &g_unit.presets[_idx];
    memcpy(p->params, g_unit.params, sizeof(p->params));
    p->alphaMatte = g_unit.alphaMatte;
    p->matteDisplay = g_unit.matteDisplay;
    p->mirror = g_unit.mirror;
    /* The last byte stays zero, so a stored name is at most 63 bytes. */
    memset(p->name, 0, NAME_SIZE);
    memcpy(p->name, _pName, _nameSize < NAME_SIZE - 1 ? _nameSize : NAME_SIZE - 1);
    return KCC_OK;
}

int devGetPresetName(DeviceHandler *_h, uint32_t _idx, uint8_t *_pName, uint32_t _nameSize)
{
    uint32_t i;
    REQUIRE_UNIT(_h);
    if (_idx >= PRESET_COUNT || _pName == NULL)
        return KCC_WRONG_ARGUMENTS;
    for (i = 0; i < _nameSize; i++)
        _pName[i] = i < NAME_SIZE ? g_unit.presets[_idx].name[i] : 0;
    return KCC_OK;
}

int devFindBackgroundColor(DeviceHandler *_h, BackgroundColor *_pColor)
{
    REQUIRE_UNIT(_h);
    if (_pColor == NULL || g_unit.backgroundFormat.format == 0)
        return KCC_WRONG_ARGUMENTS;
    *_pColor = g_unit.background;
    return KCC_OK;
}

int devGetRefColors(DeviceHandler *_h, ReferenceColors *_pColors)
{
    REQUIRE_UNIT(_h);
    if (_pColors == NULL)
        return KCC_WRONG_ARGUMENTS;
    *_pColors = g_unit.refColors;
    return KCC_OK;
}

int firmwareOpen(FirmwareHandler *_fh, const char *_pName)
{
    FILE *file;
    FirmwareHeader *header;
    FirmwarePayload *payload;
    long end;

    if (_fh == NULL || _pName == NULL)
        return KCC_WRONG_ARGUMENTS;
    file = fopen(_pName, "rb");
    if (file == NULL)
        return KCC_CANT_OPEN_FILE;
    header = malloc(sizeof(FirmwareHeader));
    if (fread(header, sizeof(FirmwareHeader), 1, file) != 1)
    {
        free(header);
        fclose(file);
        return KCC_CANT_READ_FILE;
    }
    if (header->magic != FIRMWARE_MAGIC || fseek(file, 0, SEEK_END) != 0 || (end = ftell(file)) <= (long)sizeof(FirmwareHeader))
    {
        free(header);
        fclose(file);
        return KCC_INVALID_FIRMWARE_FILE;
    }
    payload = malloc(sizeof(FirmwarePayload) + (size_t)end - sizeof(FirmwareHeader));
    payload->size = (size_t)end - sizeof(FirmwareHeader);
    if (fseek(file, sizeof(FirmwareHeader), SEEK_SET) != 0 || fread(payload->bytes, 1, payload->size, file) != payload->size)
    {
        free(payload);
        free(header);
        fclose(file);
        return KCC_CANT_READ_FILE;
    }
    fclose(file);
    _fh->firmwareHeader = header;
    _fh->firmwareData = payload;
    return KCC_OK;
}

int firmwareClose(FirmwareHandler *_fh)
{
    if (_fh == NULL || _fh->firmwareHeader == NULL)
        return KCC_WRONG_ARGUMENTS;
    free(_fh->firmwareHeader);
    free(_fh->firmwareData);
    _fh->firmwareHeader = NULL;
    _fh->firmwareData = NULL;
    return KCC_OK;
}

int firmwareGetVersion(FirmwareHandler *_fh, DeviceVersion *_version)
{
    if (_fh == NULL || _fh->firmwareHeader == NULL || _version == NULL)
        return KCC_WRONG_ARGUMENTS;
    *_version = ((FirmwareHeader *)_fh->firmwareHeader)->version;
    return KCC_OK;
}

int firmwareGetCreationTime(FirmwareHandler *_fh, FirmwareTime *_time)
{
    if (_fh == NULL || _fh->firmwareHeader == NULL || _time == NULL)
        return KCC_WRONG_ARGUMENTS;
    *_time = ((FirmwareHeader *)_fh->firmwareHeader)->time;
    return KCC_OK;
}

/* The unit takes the file's versions; it answers once it runs them. */
int firmwareUpdate(DeviceHandler *_h, FirmwareHandler *_fh)
{
    REQUIRE_UNIT(_h);
    if (_fh == NULL || _fh->firmwareHeader == NULL)
        return KCC_WRONG_ARGUMENTS;
    g_unit.version = ((FirmwareHeader *)_fh->firmwareHeader)->version;
    return KCC_OK;
}
