/*
 * Stand-in for the Windows Mobile device's ws2.dll: the one call that the library makes, which
 * formats an IPv4 socket address as text.
 */
#include <stdio.h>
#include <string.h>
#include <arpa/inet.h>
#include "device.h"

#define SOCKET_ERROR (-1)

/* The address is a 32-bit pointer, as the code passes it; the text is written as the runtime's default. */
int32_t WSAAddressToString(uint32_t address, uint32_t addressLength, void *protocolInfo, char *text,
	uint32_t *textLength)
{
	const struct sockaddr_in *socketAddress = (const struct sockaddr_in *) (uintptr_t) address;
	const uint8_t *bytes = (const uint8_t *) &socketAddress->sin_addr;
	char formatted[32];
	int length = snprintf(formatted, sizeof(formatted), "%u.%u.%u.%u", bytes[0], bytes[1], bytes[2], bytes[3]);
	if (socketAddress->sin_port != 0)
		length += snprintf(formatted + length, sizeof(formatted) - length, ":%u", ntohs(socketAddress->sin_port));
	if (*textLength < (uint32_t) length + 1)
	{
		*textLength = length + 1;
		return SOCKET_ERROR;
	}
	memcpy(text, formatted, length + 1);
	*textLength = length + 1;
	return 0;
}
