/*
 * Stand-in for the Windows Mobile device's wzcsapi.dll (Wireless Zero Configuration): the WZC
 * interface, its nearby and preferred networks and its association, on the device that the
 * settings file describes.
 */
#include <errno.h>
#include <string.h>
#include <time.h>
#include "device.h"

#define ERROR_SUCCESS 0
#define ERROR_INVALID_PARAMETER 87
#define INTF_PREFLIST 0x00040000
#define INTF_LIST_SCAN 0x08000000
#define WZCCTL_WEPK_PRESENT 0x0001

static Device *find_interface(const RawInterfaceEntry *entry)
{
	Device *device = device_get();
	return device->hasInterface && wide_equals(entry->name, device->interfaceName) ? device : NULL;
}

static int key_matches(const RawWlanConfig *config, const Network *network)
{
	return network->keyLength == 0 || ((config->controlFlags & WZCCTL_WEPK_PRESENT) &&
		config->keyLength == network->keyLength && !memcmp(config->keyMaterial, network->key, network->keyLength));
}

/* Associates with the first preferred network that is nearby and whose key fits, or with none. */
static void associate(Device *device)
{
	device->associated = -1;
	for (int p = 0; p < device->preferredCount && device->associated < 0; p++)
	{
		const RawWlanConfig *config = &device->preferred[p];
		for (int n = 0; n < device->networkCount && device->associated < 0; n++)
		{
			const Network *network = &device->networks[n];
			if (config->ssidLength == strlen(network->ssid) &&
				!memcmp(config->ssid, network->ssid, config->ssidLength) && key_matches(config, network))
				device->associated = n;
		}
	}
}

static RawData low_data(const void *data, size_t size)
{
	RawData raw = {0, NULL};
	if (size > 0)
	{
		raw.size = size;
		raw.pointer = memcpy(low_alloc(size), data, size);
	}
	return raw;
}

/* A network list as the device lays it out: the count, 4 bytes, then the entries. */
static RawData network_list(const RawWlanConfig *configs, int32_t count)
{
	RawData raw = {8 + count * sizeof(RawWlanConfig), NULL};
	raw.pointer = low_alloc(raw.size);
	memcpy(raw.pointer, &count, sizeof(count));
	memcpy(raw.pointer + 8, configs, count * sizeof(RawWlanConfig));
	return raw;
}

uint32_t WZCEnumInterfaces(const uint16_t *server, uint8_t *interfaces)
{
	Device *device = device_get();
	uint32_t count = device->hasInterface, list = 0;
	if (count && device->interfaceList == NULL)
	{
		uint32_t *entry = low_alloc(sizeof(uint32_t) + wide_size(device->interfaceName));
		entry[0] = (uint32_t) (uintptr_t) wide_copy((uint16_t *) (entry + 1), device->interfaceName);
		device->interfaceList = entry;
	}
	if (count)
		list = (uint32_t) (uintptr_t) device->interfaceList;
	memcpy(interfaces, &count, sizeof(count));
	memcpy(interfaces + 4, &list, sizeof(list));
	return ERROR_SUCCESS;
}

uint32_t WZCQueryInterface(const uint16_t *server, uint32_t flags, RawInterfaceEntry *entry, uint32_t *outFlags)
{
	Device *device = find_interface(entry);
	if (device == NULL)
		return ERROR_INVALID_PARAMETER;
	RawWlanConfig nearby[DEVICE_MAX];
	memset(nearby, 0, sizeof(nearby));
	for (int n = 0; n < device->networkCount; n++)
	{
		const Network *network = &device->networks[n];
		nearby[n].length = sizeof(RawWlanConfig);
		memcpy(nearby[n].macAddress, network->mac, sizeof(network->mac));
		nearby[n].ssidLength = strlen(network->ssid);
		memcpy(nearby[n].ssid, network->ssid, nearby[n].ssidLength);
		nearby[n].privacy = network->wepStatus;
		nearby[n].rssi = network->rssi;
		nearby[n].infrastructureMode = network->infrastructureMode;
		nearby[n].authenticationMode = network->authenticationMode;
		// The SSID element of the network's beacon, in a block of its own.
		uint8_t element[34] = {0, (uint8_t) nearby[n].ssidLength};
		memcpy(element + 2, network->ssid, nearby[n].ssidLength);
		nearby[n].networkData = low_data(element, nearby[n].ssidLength + 2);
	}
	entry->description = wide_copy(low_alloc(wide_size(device->description)), device->description);
	entry->nearbyNetworks = network_list(nearby, device->networkCount);
	entry->preferredNetworks = network_list(device->preferred, device->preferredCount);
	entry->ssid = entry->bssid = (RawData) {0, NULL};
	if (device->associated >= 0)
	{
		const Network *network = &device->networks[device->associated];
		entry->ssid = low_data(network->ssid, strlen(network->ssid));
		entry->bssid = low_data(network->mac, sizeof(network->mac));
		entry->infrastructureMode = network->infrastructureMode;
		entry->authenticationMode = network->authenticationMode;
		entry->wepStatus = network->wepStatus;
	}
	*outFlags = flags;
	return ERROR_SUCCESS;
}

uint32_t WZCSetInterface(const uint16_t *server, uint32_t flags, RawInterfaceEntry *entry, uint32_t *outFlags)
{
	Device *device = find_interface(entry);
	if (device == NULL)
		return ERROR_INVALID_PARAMETER;
	if (flags & INTF_PREFLIST)
	{
		const RawData *list = &entry->preferredNetworks;
		int32_t count = 0;
		if (list->size >= 8 && list->pointer != NULL)
			memcpy(&count, list->pointer, sizeof(count));
		device->preferredCount = count < DEVICE_MAX ? count : DEVICE_MAX;
		for (int p = 0; p < device->preferredCount; p++)
		{
			RawWlanConfig *config = &device->preferred[p];
			memcpy(config, list->pointer + 8 + p * sizeof(RawWlanConfig), sizeof(RawWlanConfig));
			// The raw data blocks are the caller's: the copies keep none of them.
			config->userData = config->eapolParameters.authData = config->networkData = (RawData) {0, NULL};
		}
		associate(device);
	}
	*outFlags = flags;
	return ERROR_SUCCESS;
}

uint32_t WZCRefreshInterface(const uint16_t *server, uint32_t flags, RawInterfaceEntry *entry, uint32_t *outFlags)
{
	Device *device = find_interface(entry);
	if (device == NULL)
		return ERROR_INVALID_PARAMETER;
	if (flags & INTF_LIST_SCAN)
	{
		// The runtime's signals cut sleeps short: sleep out what is left.
		struct timespec scan = {device->scanTime / 1000, device->scanTime % 1000 * 1000000L};
		while (nanosleep(&scan, &scan) == -1 && errno == EINTR)
			;
		device_read_networks(device);
		associate(device);
	}
	*outFlags = flags;
	return ERROR_SUCCESS;
}

/* Gives back what the stand-in handed out in the entry; low_free leaves the caller's memory alone. */
void WZCDeleteIntfObj(RawInterfaceEntry *entry)
{
	low_free(entry->description);
	low_free(entry->ssid.pointer);
	low_free(entry->bssid.pointer);
	if (entry->nearbyNetworks.pointer != NULL)
	{
		int32_t count;
		memcpy(&count, entry->nearbyNetworks.pointer, sizeof(count));
		for (int n = 0; n < count; n++)
			low_free(((RawWlanConfig *) (entry->nearbyNetworks.pointer + 8))[n].networkData.pointer);
	}
	low_free(entry->nearbyNetworks.pointer);
	low_free(entry->preferredNetworks.pointer);
	low_free(entry->controlData.pointer);
}

uint32_t WZCQueryContext(const uint16_t *server, uint32_t flags, WzcContext *context, uint32_t *outFlags)
{
	memset(context, 0, sizeof(*context));
	context->rescanTimeout = device_get()->rescanTimeout;
	*outFlags = flags;
	return ERROR_SUCCESS;
}
