/*
 * Stand-in for the Windows Mobile device's ossvcs.dll: the radio devices that the settings file
 * describes, and their state.
 */
#include <stdlib.h>
#include <string.h>
#include "device.h"

int GetWirelessDevices(RadioDeviceDescription **devices, int flags)
{
	Device *device = device_get();
	*devices = NULL;
	for (int i = device->radioCount - 1; i >= 0; i--)
	{
		const Radio *radio = &device->radios[i];
		RadioDeviceDescription *rdd = malloc(sizeof(*rdd) + wide_size(radio->name) + wide_size(radio->displayName));
		rdd->pNext = *devices;
		rdd->pszDeviceName = wide_copy((uint16_t *) (rdd + 1), radio->name);
		rdd->pszDisplayName = wide_copy(rdd->pszDeviceName + strlen(radio->name) + 1, radio->displayName);
		rdd->dwState = rdd->dwDesired = radio->state;
		rdd->DeviceType = radio->type;
		*devices = rdd;
	}
	return 0;
}

int ChangeRadioState(const RadioDeviceDescription *rdd, int state, int saveAction)
{
	Device *device = device_get();
	for (int i = 0; i < device->radioCount; i++)
	{
		if (wide_equals(rdd->pszDeviceName, device->radios[i].name))
		{
			device->radios[i].state = state;
			return 0;
		}
	}
	return 1;
}

int FreeDeviceList(RadioDeviceDescription *devices)
{
	while (devices != NULL)
	{
		RadioDeviceDescription *next = devices->pNext;
		free(devices);
		devices = next;
	}
	return 0;
}
