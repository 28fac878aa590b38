/*
 * Stand-in for the Windows Mobile device's DLLs: the device state that they share, read from the
 * settings file named by STANDIN_DEVICE, and the memory below 2 GB that they hand out.
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <arpa/inet.h>
#include <sys/mman.h>
#include "device.h"

#define LOW_START 0x10000000UL
#define LOW_END 0x80000000UL

static Device device;

typedef struct
{
	void *block;
	size_t length;
} LowBlock;

static LowBlock *lowBlocks;
static int lowCount;
static uintptr_t lowNext = LOW_START;

void *low_alloc(size_t size)
{
	size_t length = (size + 4095) & ~(size_t) 4095;
	for (int pass = 0; pass < 2; pass++, lowNext = LOW_START)
	{
		for (uintptr_t hint = lowNext; hint + length <= LOW_END; hint += 4096)
		{
			void *block = mmap((void *) hint, length, PROT_READ | PROT_WRITE,
				MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
			if (block == MAP_FAILED)
				continue;
			if (block != (void *) hint)
			{
				munmap(block, length);
				continue;
			}
			lowNext = hint + length;
			lowBlocks = realloc(lowBlocks, (lowCount + 1) * sizeof(LowBlock));
			lowBlocks[lowCount++] = (LowBlock) {block, length};
			return block;
		}
	}
	abort();
}

void low_free(void *block)
{
	for (int i = 0; i < lowCount; i++)
	{
		if (lowBlocks[i].block == block)
		{
			munmap(block, lowBlocks[i].length);
			lowBlocks[i] = lowBlocks[--lowCount];
			return;
		}
	}
}

size_t wide_size(const char *text)
{
	return (strlen(text) + 1) * sizeof(uint16_t);
}

uint16_t *wide_copy(uint16_t *target, const char *text)
{
	size_t i = 0;
	do
		target[i] = (unsigned char) text[i];
	while (text[i++]);
	return target;
}

int wide_equals(const uint16_t *wide, const char *text)
{
	if (wide == NULL)
		return 0;
	size_t i = 0;
	while (text[i] && wide[i] == (unsigned char) text[i])
		i++;
	return !text[i] && !wide[i];
}

static char *next_word(char **line)
{
	char *word = *line + strspn(*line, " \t\r\n");
	if (!*word)
		return NULL;
	*line = word + strcspn(word, " \t\r\n");
	if (**line)
		*(*line)++ = 0;
	return word;
}

static void copy_rest(char *target, size_t size, char *line)
{
	line += strspn(line, " \t");
	size_t length = strcspn(line, "\r\n");
	while (length > 0 && (line[length - 1] == ' ' || line[length - 1] == '\t'))
		length--;
	snprintf(target, size, "%.*s", (int) length, line);
}

static void read_network(Device *device, char *line)
{
	char *ssid = next_word(&line), *mac = next_word(&line), *rssi = next_word(&line);
	char *infrastructure = next_word(&line), *authentication = next_word(&line), *wep = next_word(&line);
	char *key = next_word(&line);
	if (wep == NULL || device->networkCount == DEVICE_MAX)
		return;
	Network *network = &device->networks[device->networkCount++];
	memset(network, 0, sizeof(Network));
	snprintf(network->ssid, sizeof(network->ssid), "%s", ssid);
	sscanf(mac, "%hhx:%hhx:%hhx:%hhx:%hhx:%hhx", &network->mac[0], &network->mac[1], &network->mac[2],
		&network->mac[3], &network->mac[4], &network->mac[5]);
	network->rssi = atoi(rssi);
	network->infrastructureMode = strtoul(infrastructure, NULL, 0);
	network->authenticationMode = strtoul(authentication, NULL, 0);
	network->wepStatus = strtoul(wep, NULL, 0);
	while (key != NULL && key[0] && key[1] && network->keyLength < sizeof(network->key))
	{
		sscanf(key, "%2hhx", &network->key[network->keyLength++]);
		key += 2;
	}
}

/* A GUID as text, "{...}", into the layout of a .NET Guid: three little-endian numbers, then 8 bytes. */
static void read_guid(uint8_t *guid, const char *text)
{
	struct
	{
		uint32_t data1;
		uint16_t data2, data3;
		uint8_t data4[8];
	} value = {0};
	sscanf(text, "{%8x-%4hx-%4hx-%2hhx%2hhx-%2hhx%2hhx%2hhx%2hhx%2hhx%2hhx}", &value.data1, &value.data2,
		&value.data3, &value.data4[0], &value.data4[1], &value.data4[2], &value.data4[3], &value.data4[4],
		&value.data4[5], &value.data4[6], &value.data4[7]);
	memcpy(guid, &value, 16);
}

static void read_settings(Device *device, int networksOnly)
{
	FILE *file = fopen(device->path, "r");
	char buffer[1024];
	while (file != NULL && fgets(buffer, sizeof(buffer), file))
	{
		char *line = buffer;
		line[strcspn(line, "#")] = 0;
		char *item = next_word(&line);
		if (item == NULL)
			continue;
		if (!strcmp(item, "network"))
			read_network(device, line);
		else if (networksOnly)
			continue;
		else if (!strcmp(item, "interface") && (item = next_word(&line)) != NULL)
		{
			device->hasInterface = 1;
			snprintf(device->interfaceName, sizeof(device->interfaceName), "%s", item);
			copy_rest(device->description, sizeof(device->description), line);
		}
		else if (!strcmp(item, "address"))
			inet_pton(AF_INET, next_word(&line) ?: "", &device->address);
		else if (!strcmp(item, "destination") && device->destinationCount < DEVICE_MAX)
		{
			Destination *destination = &device->destinations[device->destinationCount++];
			snprintf(destination->name, sizeof(destination->name), "%s", next_word(&line) ?: "");
			read_guid(destination->guid, next_word(&line) ?: "");
		}
		else if (!strcmp(item, "timers"))
			sscanf(line, "%u %u", &device->rescanTimeout, &device->scanTime);
		else if (!strcmp(item, "radio") && device->radioCount < DEVICE_MAX)
		{
			Radio *radio = &device->radios[device->radioCount++];
			radio->type = atoi(next_word(&line) ?: "0");
			radio->state = atoi(next_word(&line) ?: "0");
			snprintf(radio->name, sizeof(radio->name), "%s", next_word(&line) ?: "");
			copy_rest(radio->displayName, sizeof(radio->displayName), line);
		}
	}
	if (file != NULL)
		fclose(file);
}

void device_read_networks(Device *device)
{
	device->networkCount = 0;
	read_settings(device, 1);
}

Device *device_get(void)
{
	const char *path = getenv("STANDIN_DEVICE");
	if (path == NULL)
		path = "";
	if (device.path[0] && !strcmp(device.path, path))
		return &device;
	low_free(device.interfaceList);
	low_free(device.addressBlock);
	memset(&device, 0, sizeof(device));
	snprintf(device.path, sizeof(device.path), "%s", path);
	device.associated = -1;
	read_settings(&device, 0);
	return &device;
}
