/*
 * Stand-in for the Windows Mobile device's DLLs (wzcsapi.dll, ossvcs.dll, cellcore.dll, ws2.dll):
 * not a device, but a plain replacement that lets the library's own code run, on a device that
 * the settings file named by STANDIN_DEVICE describes.
 *
 * The structures mirror the library's C# structures field for field, in the 64-bit layout that
 * the process here marshals them in.
 */
#ifndef DEVICE_H
#define DEVICE_H

#include <stddef.h>
#include <stdint.h>

#define DEVICE_MAX 32

typedef struct
{
	uint32_t size;
	uint8_t *pointer;
} RawData;

typedef struct
{
	uint32_t size, hopPattern, hopSet, dwellTime;
} FrequencyHoppingConfiguration;

typedef struct
{
	uint32_t size, beaconPeriod, atimWindow, dsConfig;
	FrequencyHoppingConfiguration fhConfig;
} RadioConfiguration;

typedef struct
{
	uint32_t enabled8021x, eapFlags, eapType;
	RawData authData;
} EapolParameters;

typedef struct
{
	uint32_t length, controlFlags;
	uint8_t macAddress[6], reserved[2];
	uint32_t ssidLength;
	uint8_t ssid[32];
	uint32_t privacy;
	int32_t rssi;
	uint32_t networkTypeInUse;
	RadioConfiguration configuration;
	uint32_t infrastructureMode;
	uint8_t supportedRates[8];
	uint32_t keyIndex, keyLength;
	uint8_t keyMaterial[32];
	uint32_t authenticationMode;
	RawData userData;
	EapolParameters eapolParameters;
	RawData networkData;
	uint32_t wpaMulticastCipher, mediaType;
} RawWlanConfig;

typedef struct
{
	uint16_t *name, *description;
	uint32_t mediaState, mediaType, physicalMediaType, infrastructureMode, authenticationMode, wepStatus,
		controlFlags, capabilities;
	RawData ssid, bssid, nearbyNetworks, preferredNetworks, controlData;
} RawInterfaceEntry;

typedef struct
{
	uint32_t rescanTimeout, mediaConnectTimeout, retryTimeout, failedTimeout;
} WzcContext;

typedef struct RadioDeviceDescription
{
	struct RadioDeviceDescription *pNext;
	uint16_t *pszDeviceName, *pszDisplayName;
	int32_t dwState, dwDesired, DeviceType;
} RadioDeviceDescription;

typedef struct
{
	uint32_t size, params, flags, priority;
	int32_t exclusive, disabled;
	uint8_t destNet[16];
	void *handle;
	uint32_t msg;
	int32_t lParam;
	uint32_t maxCost, minRcvBw, maxConnLatency;
} ConnectionInfo;

typedef struct
{
	int16_t year, month, dayOfWeek, day, hour, minute, second, milliseconds;
} SystemTime;

typedef struct DetailedConnectionStatus
{
	struct DetailedConnectionStatus *next;
	uint32_t version, params, connectionType, connectionSubtype, flags, secure;
	uint8_t destinationNetwork[16], sourceNetwork[16];
	uint16_t *description, *adapterName;
	uint32_t status;
	SystemTime lastConnectionTime;
	uint32_t signalQuality, ipAddressPointer;
} DetailedConnectionStatus;

/* A nearby network: the key is the key material that the access point expects. */
typedef struct
{
	char ssid[33];
	uint8_t mac[6];
	int32_t rssi;
	uint32_t infrastructureMode, authenticationMode, wepStatus, keyLength;
	uint8_t key[32];
} Network;

typedef struct
{
	int type, state;
	char name[128], displayName[128];
} Radio;

typedef struct
{
	char name[64];
	uint8_t guid[16];
} Destination;

/* A connection that the Connection Manager established: its handle is its index plus one. */
typedef struct
{
	uint8_t destination[16];
	uint32_t status;
	int released;
} Connection;

typedef struct
{
	char path[4096];
	int hasInterface;
	char interfaceName[128], description[128];
	uint32_t address, rescanTimeout, scanTime;
	Network networks[DEVICE_MAX];
	int networkCount;
	Radio radios[DEVICE_MAX];
	int radioCount;
	Destination destinations[DEVICE_MAX];
	int destinationCount;
	RawWlanConfig preferred[DEVICE_MAX];
	int preferredCount;
	Connection connections[DEVICE_MAX];
	int connectionCount;
	int associated;
	void *interfaceList, *addressBlock;
} Device;

/* The device as the settings file describes it, read afresh when STANDIN_DEVICE names another file. */
Device *device_get(void);
/* Reads the nearby networks from the settings file as it is now. */
void device_read_networks(Device *device);

/* Memory below 2 GB, since the code reads some pointers as 32 bits; low_free ignores other memory. */
void *low_alloc(size_t size);
void low_free(void *block);

/* UTF-16 copies of plain text, for the strings the code reads with PtrToStringUni. */
size_t wide_size(const char *text);
uint16_t *wide_copy(uint16_t *target, const char *text);
int wide_equals(const uint16_t *wide, const char *text);

#endif
