/*
 * Stand-in for the Windows Mobile device's cellcore.dll (Connection Manager): the destinations
 * that the settings file describes, the connections established to them, and the Wi-Fi adapter's
 * connection as the WZC stand-in leaves it.
 */
#include <string.h>
#include <strings.h>
#include "device.h"

#define S_OK 0
#define E_FAIL ((int32_t) 0x80004005)
#define E_INSUFFICIENT_BUFFER ((int32_t) 0x8007007A)
#define CONNMGR_TYPE_NIC 2
#define CONNMGR_STATUS_CONNECTED 0x10
#define CONNMGR_STATUS_DISCONNECTED 0x20
#define CONNMGR_STATUS_NOPATHTODESTINATION 0x24

static const Destination *find_destination(const Device *device, const char *name)
{
	for (int i = 0; i < device->destinationCount; i++)
		if (!strcasecmp(device->destinations[i].name, name))
			return &device->destinations[i];
	return NULL;
}

static Connection *find_connection(Device *device, void *handle)
{
	uintptr_t index = (uintptr_t) handle - 1;
	if (index < (uintptr_t) device->connectionCount && !device->connections[index].released)
		return &device->connections[index];
	return NULL;
}

/* A host name without a dot is on the Work network, any other on the Internet. */
int32_t ConnMgrMapURL(const char *url, uint8_t *guid, int32_t index)
{
	const char *host = strstr(url, "://");
	host = host != NULL ? host + 3 : url;
	size_t length = strcspn(host, ":/?#");
	const Destination *destination = find_destination(device_get(), memchr(host, '.', length) ? "Internet" : "Work");
	if (destination == NULL)
		return E_FAIL;
	memcpy(guid, destination->guid, 16);
	return S_OK;
}

int32_t ConnMgrMapConRef(int32_t type, const char *name, uint8_t *guid)
{
	const Destination *destination = find_destination(device_get(), name);
	if (destination == NULL)
		return E_FAIL;
	memcpy(guid, destination->guid, 16);
	return S_OK;
}

int32_t ConnMgrEstablishConnectionSync(const ConnectionInfo *info, void **handle, uint32_t timeout, uint32_t *status)
{
	Device *device = device_get();
	if (device->connectionCount == DEVICE_MAX)
		return E_FAIL;
	Connection *connection = &device->connections[device->connectionCount++];
	memcpy(connection->destination, info->destNet, 16);
	connection->status = CONNMGR_STATUS_NOPATHTODESTINATION;
	for (int i = 0; i < device->destinationCount; i++)
		if (!memcmp(device->destinations[i].guid, info->destNet, 16))
			connection->status = CONNMGR_STATUS_CONNECTED;
	*handle = (void *) (uintptr_t) device->connectionCount;
	*status = connection->status;
	return S_OK;
}

int32_t ConnMgrEstablishConnection(const ConnectionInfo *info, void **handle)
{
	uint32_t status;
	return ConnMgrEstablishConnectionSync(info, handle, 0, &status);
}

int32_t ConnMgrConnectionStatus(void *handle, uint32_t *status)
{
	Connection *connection = find_connection(device_get(), handle);
	if (connection == NULL)
		return E_FAIL;
	*status = connection->status;
	return S_OK;
}

int32_t ConnMgrReleaseConnection(void *handle, int32_t cache)
{
	Connection *connection = find_connection(device_get(), handle);
	if (connection == NULL)
		return E_FAIL;
	connection->released = 1;
	return S_OK;
}

/* The records, first the Wi-Fi adapter's and then one for each connection, with their strings after them. */
int32_t ConnMgrQueryDetailedStatus(uint8_t *buffer, uint32_t *size)
{
	Device *device = device_get();
	const char *ssid = device->associated >= 0 ? device->networks[device->associated].ssid : "";
	int count = 1;
	for (int i = 0; i < device->connectionCount; i++)
		count += !device->connections[i].released;
	size_t recordsSize = count * sizeof(DetailedConnectionStatus);
	size_t needed = recordsSize + wide_size(device->interfaceName) + wide_size(ssid);
	if (buffer == NULL || *size < needed)
	{
		*size = needed;
		return E_INSUFFICIENT_BUFFER;
	}
	memset(buffer, 0, recordsSize);
	DetailedConnectionStatus *record = (DetailedConnectionStatus *) buffer;
	record->connectionType = CONNMGR_TYPE_NIC;
	record->adapterName = wide_copy((uint16_t *) (buffer + recordsSize), device->interfaceName);
	record->description = wide_copy(record->adapterName + strlen(device->interfaceName) + 1, ssid);
	record->status = CONNMGR_STATUS_DISCONNECTED;
	if (device->associated >= 0)
	{
		// The address block: a 32-bit count, then the socket address, kept below 2 GB.
		if (device->addressBlock == NULL)
		{
			uint8_t *block = device->addressBlock = low_alloc(20);
			uint32_t one = 1;
			uint16_t family = 2;
			memcpy(block, &one, 4);
			memcpy(block + 4, &family, 2);
			memcpy(block + 8, &device->address, 4);
		}
		record->status = CONNMGR_STATUS_CONNECTED;
		record->ipAddressPointer = (uint32_t) (uintptr_t) device->addressBlock;
	}
	for (int i = 0; i < device->connectionCount; i++)
	{
		if (device->connections[i].released)
			continue;
		record->next = record + 1;
		record++;
		memcpy(record->destinationNetwork, device->connections[i].destination, 16);
		record->status = device->connections[i].status;
	}
	return S_OK;
}
