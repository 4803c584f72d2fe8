/* Stand-in for the FTDI D2XX driver library (FTD2XX.dll), a vendor driver in front of a device
 * that is not here. Only the functions that TEDD2XXDeviceManager calls, with the signatures its
 * DllImports declare. Device n is /dev/ttyUSB<n>, the display-unit stand-in's port; the bytes
 * pass through it as they are. Built as bin/FTD2XX.dll, the name .NET loads for "FTD2XX.dll". */
#include <fcntl.h>
#include <poll.h>
#include <stdint.h>
#include <stdio.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

#define FT_OK 0
#define FT_INVALID_HANDLE 1
#define FT_DEVICE_NOT_FOUND 2
#define FT_IO_ERROR 4
#define MAX_HANDLES 1024

static int read_timeout[MAX_HANDLES]; /* ms; 0 waits for ever, as the driver's default */

int FT_Open(uint32_t port, uint32_t *handle)
{
    char path[32];
    struct termios tio;
    int fd;

    snprintf(path, sizeof path, "/dev/ttyUSB%u", port);
    fd = open(path, O_RDWR | O_NOCTTY);
    if (fd < 0)
        return FT_DEVICE_NOT_FOUND;
    if (fd >= MAX_HANDLES) {
        close(fd);
        return FT_IO_ERROR;
    }
    if (tcgetattr(fd, &tio) == 0) {
        cfmakeraw(&tio);
        tcsetattr(fd, TCSANOW, &tio);
    }
    read_timeout[fd] = 0;
    *handle = (uint32_t)fd;
    return FT_OK;
}

int FT_Close(uint32_t handle)
{
    return close((int)handle) == 0 ? FT_OK : FT_INVALID_HANDLE;
}

int FT_Write(uint32_t handle, void *buffer, uint32_t count, uint32_t *written)
{
    ssize_t n = write((int)handle, buffer, count);
    *written = n > 0 ? (uint32_t)n : 0;
    return n < 0 ? FT_IO_ERROR : FT_OK;
}

static long now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000L + ts.tv_nsec / 1000000L;
}

/* Returns when count bytes are read or the read timeout has passed. */
int FT_Read(uint32_t handle, void *buffer, uint32_t count, uint32_t *returned)
{
    int fd = (int)handle;
    long deadline = now_ms() + read_timeout[fd];
    struct pollfd pfd = { fd, POLLIN, 0 };

    *returned = 0;
    while (*returned < count) {
        int wait = -1;
        ssize_t n;
        if (read_timeout[fd] > 0) {
            wait = (int)(deadline - now_ms());
            if (wait <= 0)
                break;
        }
        if (poll(&pfd, 1, wait) <= 0)
            break;
        n = read(fd, (char *)buffer + *returned, count - *returned);
        if (n <= 0)
            return FT_IO_ERROR;
        *returned += (uint32_t)n;
    }
    return FT_OK;
}

int FT_SetTimeouts(uint32_t handle, uint32_t read_ms, uint32_t write_ms)
{
    if (handle >= MAX_HANDLES)
        return FT_INVALID_HANDLE;
    read_timeout[handle] = (int)read_ms;
    return FT_OK;
}

int FT_SetBaudRate(uint32_t handle, uint32_t baud) { return FT_OK; }
int FT_SetDataCharacteristics(uint32_t handle, uint8_t bits, uint8_t stop, uint8_t parity) { return FT_OK; }
int FT_SetFlowControl(uint32_t handle, uint16_t flow, uint8_t xon, uint8_t xoff) { return FT_OK; }
int FT_Purge(uint32_t handle, uint32_t mask) { return FT_OK; }
int FT_Rescan(void) { return FT_OK; }
int FT_Reload(int vid, int pid) { return FT_OK; }
