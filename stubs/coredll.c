/*
 * Native stand-in for the device's coredll.dll, cellcore.dll and aygshell.dll (Mono loads
 * libcoredll.so, libCoredll.so, libcellcore.so and libaygshell.so from the program's folder; the
 * build makes them all from this file). It keeps the
 * device's state in "key=value" files in the device-state folder (DEVICE_STATE_DIR, by default
 * ~/.device-stand-in), shared with the managed stand-ins:
 *   power.txt   system = last SetSystemPowerState flags; <device> = its power state (D0..D4);
 *               notify.<device> = the state last asked for by DevicePowerNotify
 *   radio.txt   equipment = LINEEQUIPSTATE of the cellular line; registered = 0/1
 *   windows.txt <hwnd> = pid|text of the live message windows (written by MessageWindow)
 *   sound.txt   beeps = how many MessageBeep calls, last = the last one's flags
 *   status.txt  PlatformType = PocketPC (the default) or SmartPhone
 * The phone offers one line device, named "Cellular Line".
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <signal.h>
#include <errno.h>
#include <sys/stat.h>
#include <sys/types.h>
#include <unistd.h>

#define LINE_SIZE 1024

static void state_path(const char *file, char *out, size_t size)
{
    const char *dir = getenv("DEVICE_STATE_DIR");
    char fallback[LINE_SIZE];
    if (dir == NULL || *dir == 0) {
        snprintf(fallback, sizeof fallback, "%s/.device-stand-in", getenv("HOME") ? getenv("HOME") : ".");
        dir = fallback;
    }
    mkdir(dir, 0755);
    snprintf(out, size, "%s/%s", dir, file);
}

/* Copies the value of key into value; returns 0 when the key is not there. */
static int kv_get(const char *file, const char *key, char *value, size_t size)
{
    char path[LINE_SIZE], line[LINE_SIZE];
    size_t keylen = strlen(key);
    int found = 0;
    FILE *f;
    state_path(file, path, sizeof path);
    f = fopen(path, "r");
    if (f == NULL)
        return 0;
    while (!found && fgets(line, sizeof line, f)) {
        if (strncmp(line, key, keylen) == 0 && line[keylen] == '=') {
            line[strcspn(line, "\r\n")] = 0;
            snprintf(value, size, "%s", line + keylen + 1);
            found = 1;
        }
    }
    fclose(f);
    return found;
}

static void kv_set(const char *file, const char *key, const char *value)
{
    char path[LINE_SIZE], tmp[LINE_SIZE + 8], line[LINE_SIZE];
    size_t keylen = strlen(key);
    FILE *in, *out;
    state_path(file, path, sizeof path);
    snprintf(tmp, sizeof tmp, "%s.%d", path, (int)getpid());
    out = fopen(tmp, "w");
    if (out == NULL)
        return;
    in = fopen(path, "r");
    if (in != NULL) {
        while (fgets(line, sizeof line, in))
            if (!(strncmp(line, key, keylen) == 0 && line[keylen] == '='))
                fputs(line, out);
        fclose(in);
    }
    fprintf(out, "%s=%s\n", key, value);
    fclose(out);
    rename(tmp, path);
}

static int kv_get_int(const char *file, const char *key, int fallback)
{
    char value[LINE_SIZE];
    return kv_get(file, key, value, sizeof value) ? atoi(value) : fallback;
}

static void kv_set_int(const char *file, const char *key, int value)
{
    char text[32];
    snprintf(text, sizeof text, "%d", value);
    kv_set(file, key, text);
}

/* ---- power ---- */

int SetSystemPowerState(const char *state, int flags, int options)
{
    char text[32];
    snprintf(text, sizeof text, "0x%08X", flags);
    kv_set("power.txt", "system", text);
    return 0;
}

int SetDevicePower(const char *device, int flags, int state)
{
    if (device == NULL)
        return 87; /* ERROR_INVALID_PARAMETER */
    kv_set_int("power.txt", device, state);
    return 0;
}

int DevicePowerNotify(const char *device, int state, int flags)
{
    char key[LINE_SIZE];
    if (device == NULL)
        return 87;
    snprintf(key, sizeof key, "notify.%s", device);
    kv_set_int("power.txt", key, state);
    return 0;
}

/* ---- windows ---- */

/* Finds a live window by its text (the class is not compared: every window is a message window). */
void *FindWindow(const char *className, const char *windowName)
{
    char path[LINE_SIZE], line[LINE_SIZE];
    long found = 0;
    FILE *f;
    state_path("windows.txt", path, sizeof path);
    f = fopen(path, "r");
    if (f == NULL)
        return NULL;
    while (found == 0 && fgets(line, sizeof line, f)) {
        char *eq = strchr(line, '='), *bar;
        if (eq == NULL || (bar = strchr(eq, '|')) == NULL)
            continue;
        line[strcspn(line, "\r\n")] = 0;
        if (windowName != NULL && strcmp(bar + 1, windowName) != 0)
            continue;
        if (kill((pid_t)atoi(eq + 1), 0) == 0 || errno == EPERM)
            found = atol(line);
    }
    fclose(f);
    return (void *)found;
}

void *GetModuleHandle(const char *name)
{
    return (void *)1;
}

/* ---- TAPI: one line device, the cellular line ---- */

#define LINE_APP ((void *)0x7A1)
#define LINE_HANDLE_BASE 0x7B0
#define LINEEQUIPSTATE_FULL 5
#define LINERADIOSUPPORT_OFF 1
#define LINERADIOSUPPORT_ON 2
#define LINEERR_INVALLINEHANDLE 0x8000002B
#define LINEERR_BADDEVICEID 0x80000002

int lineInitializeEx(void **lineApp, void *instance, int callback, const char *appName,
                     int *numDevs, int *apiVersion, void *params)
{
    *lineApp = LINE_APP;
    *numDevs = 1;
    return 0;
}

int lineShutdown(void *lineApp)
{
    return 0;
}

/* Fills LINEDEVCAPS: its fixed part is 51 ints; the line name follows it in UTF-16. */
int lineGetDevCaps(void *lineApp, int deviceID, int apiVersion, int extVersion, unsigned char *caps)
{
    static const char name[] = "Cellular Line";
    int total, offset = 51 * 4, size = (int)(sizeof name) * 2, i;
    if (deviceID != 0)
        return (int)LINEERR_BADDEVICEID;
    memcpy(&total, caps, 4);
    memset(caps + 4, 0, offset - 4);
    if (total < offset + size)
        return 0;
    for (i = 0; i < (int)sizeof name; i++) {
        caps[offset + 2 * i] = (unsigned char)name[i];
        caps[offset + 2 * i + 1] = 0;
    }
    memcpy(caps + 32, &size, 4);
    memcpy(caps + 36, &offset, 4);
    return 0;
}

int lineOpen(void *lineApp, int deviceID, void **line, int apiVersion, int extVersion,
             int callbackInstance, int privileges, int mediaModes, void *callParams)
{
    if (deviceID != 0)
        return (int)LINEERR_BADDEVICEID;
    *line = (void *)(long)LINE_HANDLE_BASE;
    return 0;
}

int lineClose(void *line)
{
    return line == (void *)(long)LINE_HANDLE_BASE ? 0 : (int)LINEERR_INVALLINEHANDLE;
}

int lineSetEquipmentState(void *line, int state)
{
    if (line != (void *)(long)LINE_HANDLE_BASE)
        return (int)LINEERR_INVALLINEHANDLE;
    kv_set_int("radio.txt", "equipment", state);
    return 0;
}

int lineGetEquipmentState(void *line, int *state, int *radioSupport)
{
    if (line != (void *)(long)LINE_HANDLE_BASE)
        return (int)LINEERR_INVALLINEHANDLE;
    *state = kv_get_int("radio.txt", "equipment", LINEEQUIPSTATE_FULL);
    *radioSupport = *state == LINEEQUIPSTATE_FULL ? LINERADIOSUPPORT_ON : LINERADIOSUPPORT_OFF;
    return 0;
}

int lineRegister(void *line, int mode, const char *op, int format)
{
    if (line != (void *)(long)LINE_HANDLE_BASE)
        return (int)LINEERR_INVALLINEHANDLE;
    kv_set_int("radio.txt", "registered", 1);
    return 0;
}

int lineUnregister(void *line)
{
    if (line != (void *)(long)LINE_HANDLE_BASE)
        return (int)LINEERR_INVALLINEHANDLE;
    kv_set_int("radio.txt", "registered", 0);
    return 0;
}

/* ---- shell and system ---- */

/* SPI_GETPLATFORMTYPE (257) writes the platform name, UTF-16, into the buffer: the value of
   PlatformType in status.txt, "PocketPC" (touch screen) unless it says "SmartPhone". */
int SystemParametersInfo(unsigned int action, unsigned int size, unsigned short *buffer, unsigned int winIni)
{
    char name[64];
    unsigned int i;
    if (action != 257 || buffer == NULL)
        return 0;
    if (!kv_get("status.txt", "PlatformType", name, sizeof name))
        strcpy(name, "PocketPC");
    for (i = 0; name[i] != 0 && (i + 1) * 2 < size; i++)
        buffer[i] = (unsigned char)name[i];
    buffer[i] = 0;
    return 1;
}

/* SM_CXVSCROLL (2) is the width of a scroll bar; the other metrics are not kept. */
int GetSystemMetrics(int index)
{
    return index == 2 ? 13 : 0;
}

/* No key is held down on this device. */
short GetAsyncKeyState(int key)
{
    return 0;
}

/* Counts the beeps in sound.txt (beeps = how many, last = the last sound's flags). */
void MessageBeep(int flags)
{
    kv_set_int("sound.txt", "beeps", kv_get_int("sound.txt", "beeps", 0) + 1);
    kv_set_int("sound.txt", "last", flags);
}

/* PPN_UNATTENDEDMODE keeps the device running with the screen off; kept in power.txt. */
int PowerPolicyNotify(int message, int data)
{
    char key[32];
    snprintf(key, sizeof key, "policy.%d", message);
    kv_set_int("power.txt", key, data);
    return 1;
}

/* Asks the other programs to free memory; no other program runs on this device. */
int SHCloseApps(int bytes)
{
    return 1;
}

int SHInitExtraControls(void)
{
    return 1;
}

/* Creates a child window (the SIP preference window): a new handle, and nothing is drawn. */
void *CreateWindowExW(unsigned int exStyle, const unsigned short *className, const unsigned short *windowName,
                      unsigned int style, int x, int y, int width, int height, void *parent, void *menu,
                      void *instance, void *param)
{
    static long handle = 0x1000;
    return (void *)++handle;
}
