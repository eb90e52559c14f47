// Stand-in for the eye tracker (a device) behind its native stream engine library, "stream_engine"
// (libstream_engine.so, built by RegionInteractionStandIn.csproj): the calls that 011's
// StreamEngineInterop and the region-interaction stand-in make, with their native layouts, over one
// device on this machine.
// - BM_EYE_TRACKER_MODEL names the model the device reports; unset or empty, no tracker is connected.
// - BM_EYE_TRACKER_GAZE names a text file of gaze points, "x y" a line in pixels of the screen the
//   tracker is mounted on. A subscribed device gives a gaze point each frame (30 a second): the one on
//   the file's last line, where the eyes stay until the run adds another; a line that is not two
//   numbers (such as "-"), an empty or missing file, is no gaze (the eyes are away).
// - The tracker is mounted on the host's one screen, 1920x1080 pixels (stubs/host/user32.cpp), and
//   reports gaze points as fractions of it.
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))
#define DEVICE_URL "standin://eyetracker/0"
#define SCREEN_WIDTH 1920
#define SCREEN_HEIGHT 1080

enum { NO_ERROR = 0, INTERNAL = 1, CONNECTION_FAILED = 5, TIMED_OUT = 6,
       INVALID_PARAMETER = 8, ALREADY_SUBSCRIBED = 11, NOT_SUBSCRIBED = 12 };

typedef struct { int64_t timestamp_us; int validity; float x, y; } gaze_point_t;
typedef void (*url_receiver_t)(const char* url, void* user_data);
typedef void (*gaze_point_callback_t)(const gaze_point_t* point, void* user_data);

typedef struct
{
    char serial_number[256], model[256], generation[256], firmware_version[256];
    char integration_id[128], hw_calibration_version[128], hw_calibration_date[128], lot_id[128];
    char integration_type[256], runtime_build_version[256];
} device_info_t;

typedef struct { int unused; } api_t;

typedef struct
{
    char model[256];
    gaze_point_callback_t gaze_callback;
    void* gaze_user_data;
    int64_t next_frame_us;
} device_t;

static const char* Model(void)
{
    const char* model = getenv("BM_EYE_TRACKER_MODEL");
    return model && *model ? model : NULL;
}

static int64_t NowUs(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (int64_t)ts.tv_sec * 1000000 + ts.tv_nsec / 1000;
}

// The last line of the gaze file, as a fraction of the screen; 0 when there is no gaze.
static int ReadGaze(float* x, float* y)
{
    const char* path = getenv("BM_EYE_TRACKER_GAZE");
    FILE* file = path && *path ? fopen(path, "r") : NULL;
    if (!file)
        return 0;
    char line[256], last[256] = "";
    while (fgets(line, sizeof line, file))
        if (strspn(line, " \t\r\n") < strlen(line))
            strcpy(last, line);
    fclose(file);
    float px, py;
    if (sscanf(last, "%f %f", &px, &py) != 2)
        return 0;
    *x = px / SCREEN_WIDTH;
    *y = py / SCREEN_HEIGHT;
    return 1;
}

EXPORT int tobii_api_create(api_t** api, const void* custom_alloc, const void* custom_log)
{
    (void)custom_alloc, (void)custom_log;
    if (!api)
        return INVALID_PARAMETER;
    *api = calloc(1, sizeof(api_t));
    return *api ? NO_ERROR : INTERNAL;
}

EXPORT int tobii_api_destroy(api_t* api)
{
    if (!api)
        return INVALID_PARAMETER;
    free(api);
    return NO_ERROR;
}

EXPORT int tobii_enumerate_local_device_urls(api_t* api, url_receiver_t receiver, void* user_data)
{
    if (!api || !receiver)
        return INVALID_PARAMETER;
    if (Model())
        receiver(DEVICE_URL, user_data);
    return NO_ERROR;
}

EXPORT int tobii_device_create(api_t* api, const char* url, int field_of_use, device_t** device)
{
    (void)field_of_use;
    if (!api || !url || !device)
        return INVALID_PARAMETER;
    if (strcmp(url, DEVICE_URL) != 0 || !Model())
        return CONNECTION_FAILED;
    *device = calloc(1, sizeof(device_t));
    if (!*device)
        return INTERNAL;
    snprintf((*device)->model, sizeof (*device)->model, "%s", Model());
    return NO_ERROR;
}

EXPORT int tobii_device_destroy(device_t* device)
{
    if (!device)
        return INVALID_PARAMETER;
    free(device);
    return NO_ERROR;
}

EXPORT int tobii_get_device_info(device_t* device, device_info_t* info)
{
    if (!device || !info)
        return INVALID_PARAMETER;
    memset(info, 0, sizeof *info);
    snprintf(info->model, sizeof info->model, "%s", device->model);
    snprintf(info->serial_number, sizeof info->serial_number, "STANDIN-0");
    snprintf(info->generation, sizeof info->generation, "standin");
    snprintf(info->firmware_version, sizeof info->firmware_version, "1.0.0");
    return NO_ERROR;
}

EXPORT int tobii_gaze_point_subscribe(device_t* device, gaze_point_callback_t callback, void* user_data)
{
    if (!device || !callback)
        return INVALID_PARAMETER;
    if (device->gaze_callback)
        return ALREADY_SUBSCRIBED;
    device->gaze_callback = callback;
    device->gaze_user_data = user_data;
    device->next_frame_us = NowUs();
    return NO_ERROR;
}

EXPORT int tobii_gaze_point_unsubscribe(device_t* device)
{
    if (!device)
        return INVALID_PARAMETER;
    if (!device->gaze_callback)
        return NOT_SUBSCRIBED;
    device->gaze_callback = NULL;
    return NO_ERROR;
}

// Waits until one of the devices has a frame due, at most half a second.
EXPORT int tobii_wait_for_callbacks(int device_count, device_t* const* devices)
{
    if (device_count <= 0 || !devices)
        return INVALID_PARAMETER;
    int64_t due = INT64_MAX;
    for (int i = 0; i < device_count; i++)
        if (devices[i] && devices[i]->gaze_callback && devices[i]->next_frame_us < due)
            due = devices[i]->next_frame_us;
    int64_t wait = due - NowUs(), limit = 500000;
    if (wait > limit)
    {
        usleep(limit);
        return TIMED_OUT;
    }
    if (wait > 0)
        usleep(wait);
    return NO_ERROR;
}

// Gives the subscriber the gaze point of the frame that is due, if any.
EXPORT int tobii_device_process_callbacks(device_t* device)
{
    if (!device)
        return INVALID_PARAMETER;
    if (!Model())
        return CONNECTION_FAILED;
    int64_t now = NowUs();
    if (!device->gaze_callback || now < device->next_frame_us)
        return NO_ERROR;
    device->next_frame_us = now + 1000000 / 30;
    gaze_point_t point = { now, 0, 0, 0 };
    point.validity = ReadGaze(&point.x, &point.y);
    device->gaze_callback(&point, device->gaze_user_data);
    return NO_ERROR;
}
