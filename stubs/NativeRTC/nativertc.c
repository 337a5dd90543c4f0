/*
 * Stand-in for the native WebRTC library "NativeRTC" that 004_NativeRTCBridge/NativeInterop.cs
 * declares. It is not a media engine: an offer names its conductor, and once two conductors in one
 * process have exchanged offer and answer their data channel carries text and binary messages
 * straight to the other's callbacks. Video sources give a plain generated BGRA picture as
 * thumbnail; frames pushed in are accepted and dropped; audio is silent. Devices are one screen,
 * one microphone and one speaker, and every device permission is granted.
 * Built with gcc by 004_NativeRTCBridge/NativeRTCBridge.csproj (libNativeRTC.so).
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*ice_cb)(void *ctx, const char *mid, int mline, const char *sdp);
typedef void (*sdp_cb)(void *ctx, const char *sdp);
typedef void (*data_cb)(void *ctx, const char *msg);
typedef void (*bin_cb)(void *ctx, const void *data, int size);
typedef void (*conn_cb)(void *ctx, int type, int value);
typedef void (*src_cb)(void *ctx, int oldType, int newType, int srcType, int srcIndex);

typedef struct device { int id; const char *name; } device;

typedef struct conductor {
    int id;
    struct conductor *peer;
    int channel;          /* a data channel was asked for */
    int src_index, src_type;
    unsigned char *i420;
    ice_cb on_ice; void *ice_ctx;
    sdp_cb on_answer; void *answer_ctx;
    sdp_cb on_offer; void *offer_ctx;
    data_cb on_failure; void *failure_ctx;
    data_cb on_data; void *data_ctx;
    bin_cb on_bin; void *bin_ctx;
    conn_cb on_conn; void *conn_ctx;
    src_cb on_src; void *src_ctx;
} conductor;

#define MAX_CONDUCTORS 256
static conductor *all[MAX_CONDUCTORS];
static int next_id = 1;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static device screens[] = { { 0, "Screen 1" } };
static device mics[] = { { 0, "Stand-in microphone" } };
static device speakers[] = { { 0, "Stand-in speaker" } };

static conductor *find(int id)
{
    conductor *c = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_CONDUCTORS; i++)
        if (all[i] && all[i]->id == id) c = all[i];
    pthread_mutex_unlock(&lock);
    return c;
}

conductor *Create(int videoIndex, int videoType, int fps, int audioIndex)
{
    conductor *c = calloc(1, sizeof(conductor));
    c->src_index = videoIndex;
    c->src_type = videoType;
    pthread_mutex_lock(&lock);
    c->id = next_id++;
    for (int i = 0; i < MAX_CONDUCTORS; i++)
        if (!all[i]) { all[i] = c; break; }
    pthread_mutex_unlock(&lock);
    return c;
}

void Destroy(conductor *c)
{
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_CONDUCTORS; i++) {
        if (all[i] == c) all[i] = NULL;
        else if (all[i] && all[i]->peer == c) all[i]->peer = NULL;
    }
    pthread_mutex_unlock(&lock);
    free(c->i420);
    free(c);
}

static void connect_pair(conductor *a, conductor *b)
{
    a->peer = b;
    b->peer = a;
    /* type 0: ICE connection state, 2 = connected; type 1: data channel state, 1 = open */
    if (a->on_conn) { a->on_conn(a->conn_ctx, 0, 2); a->on_conn(a->conn_ctx, 1, 1); }
    if (b->on_conn) { b->on_conn(b->conn_ctx, 0, 2); b->on_conn(b->conn_ctx, 1, 1); }
}

static int sdp_id(const char *sdp, const char *kind)
{
    char prefix[32];
    snprintf(prefix, sizeof prefix, "standin-%s:", kind);
    if (!sdp || strncmp(sdp, prefix, strlen(prefix)) != 0) return 0;
    return atoi(sdp + strlen(prefix));
}

int InitializePeerConnection(conductor *c) { return 1; }

void CreateOffer(conductor *c)
{
    char sdp[64];
    snprintf(sdp, sizeof sdp, "standin-offer:%d", c->id);
    if (c->on_offer) c->on_offer(c->offer_ctx, sdp);
    if (c->on_ice) c->on_ice(c->ice_ctx, "0", 0, "candidate:standin 127.0.0.1");
}

/* The answering side: the offer names the conductor to join. */
void OnOfferRequest(conductor *c, const char *sdp)
{
    conductor *p = find(sdp_id(sdp, "offer"));
    if (!p) { if (c->on_failure) c->on_failure(c->failure_ctx, "unknown offer"); return; }
    char answer[64];
    snprintf(answer, sizeof answer, "standin-answer:%d", c->id);
    c->peer = p;
    if (c->on_answer) c->on_answer(c->answer_ctx, answer);
}

/* The offering side gets the answer: both ends are connected and the channel is open. */
void OnOfferReply(conductor *c, const char *type, const char *sdp)
{
    conductor *p = find(sdp_id(sdp, "answer"));
    if (!p) { if (c->on_failure) c->on_failure(c->failure_ctx, "unknown answer"); return; }
    connect_pair(c, p);
}

int AddIceCandidate(conductor *c, const char *mid, int mline, const char *sdp) { return 1; }
void AddServerConfig(conductor *c, const char *uri, const char *user, const char *pwd) {}
void ProcessMessages(conductor *c, int delay) {}

void Stop(conductor *c)
{
    conductor *p = c->peer;
    c->peer = NULL;
    if (p && p->peer == c) {
        p->peer = NULL;
        if (p->on_conn) p->on_conn(p->conn_ctx, 1, 0);
    }
    if (c->on_conn) c->on_conn(c->conn_ctx, 1, 0);
}

void CreateDataChannel(conductor *c, const char *label) { c->channel = 1; }
int IsDataChannelOpen(conductor *c) { return c->peer != NULL && c->peer->peer == c; }
uint64_t GetDataChannelBufferedAmount(conductor *c) { return 0; }

void DataChannelSendText(conductor *c, const char *text)
{
    conductor *p = c->peer;
    if (p && p->peer == c && p->on_data) p->on_data(p->data_ctx, text);
}

void DataChannelSendData(conductor *c, const void *data, int length)
{
    conductor *p = c->peer;
    if (p && p->peer == c && p->on_bin) p->on_bin(p->bin_ctx, data, length);
}

void SetVideoCapturer(conductor *c, int w, int h, int fps, int barcode) {}

void *VideoCapturerI420Buffer(conductor *c, int w, int h)
{
    free(c->i420);
    c->i420 = calloc((size_t)w * h * 3 / 2 + 1, 1);
    return c->i420;
}

void PushFrame(conductor *c) {}
void PushFrameData(conductor *c, void *buffer, int w, int h) {}
void RequestKeyFrame(conductor *c) {}

static void source_changed(conductor *c, int oldStatus, int newStatus, int index, int type)
{
    if (c->on_src) c->on_src(c->src_ctx, oldStatus, newStatus, type, index);
}

void AddVideoSource(conductor *c, int index, int type) { source_changed(c, 0, 1, index, type); }
void RemoveVideoSource(conductor *c, int index, int type) { source_changed(c, 1, 0, index, type); }

void ChangeVideoSource(conductor *c, int index, int type)
{
    c->src_index = index;
    c->src_type = type;
    source_changed(c, 1, 1, index, type);
}

void SetSecureDisplay(conductor *c, const char *windowIDs, int index) {}

void *GetVideoSourceDevices(conductor *c, int type, int *count) { *count = 1; return screens; }

/* A 160x90 BGRA picture: a gradient whose hue follows the source, so sources look different. */
void *GetVideoThumbnail(conductor *c, int srcId, int srcType, int *width, int *height, int *stride)
{
    int w = 160, h = 90;
    unsigned char *px = malloc((size_t)w * h * 4);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            unsigned char *p = px + (y * w + x) * 4;
            p[0] = (unsigned char)(x * 255 / w);
            p[1] = (unsigned char)(y * 255 / h);
            p[2] = (unsigned char)(srcId * 37 + srcType * 91);
            p[3] = 255;
        }
    *width = w; *height = h; *stride = w * 4;
    return px;
}

void SetAudio(conductor *c, int enable) {}
void PushAudioFrame(conductor *c, void *data, int bits, int rate, int channels, int frames) {}
int AudioChannelNumber(conductor *c) { return 1; }
int AudioSampleRate(conductor *c) { return 48000; }
int HasRemoteAudio(conductor *c) { return 0; }
void ChangeAudioSpeaker(conductor *c, int device) {}
void ChangeAudioMicrophone(conductor *c, int device) {}
void StartAudioDevice(conductor *c) {}
void StopAudioDevice(conductor *c) {}
void EnableMicrophone(conductor *c, int status) {}
void EnableSpeaker(conductor *c, int status) {}
void *GetAudioMicrophoneDevices(conductor *c, int *count) { *count = 1; return mics; }
void *GetAudioSpeakerDevices(conductor *c, int *count) { *count = 1; return speakers; }

int CheckDevicePermission(int type) { return 1; }
int RequestDevicePermission(int type) { return 1; }

void SetIceCandidateCallback(conductor *c, ice_cb cb, void *ctx) { c->on_ice = cb; c->ice_ctx = ctx; }
void SetSuccessAnswerCallback(conductor *c, sdp_cb cb, void *ctx) { c->on_answer = cb; c->answer_ctx = ctx; }
void SetSuccessOfferCallback(conductor *c, sdp_cb cb, void *ctx) { c->on_offer = cb; c->offer_ctx = ctx; }
void SetFailureCallback(conductor *c, data_cb cb, void *ctx) { c->on_failure = cb; c->failure_ctx = ctx; }
void SetDataMessageCallback(conductor *c, data_cb cb, void *ctx) { c->on_data = cb; c->data_ctx = ctx; }
void SetBinaryMessageCallback(conductor *c, bin_cb cb, void *ctx) { c->on_bin = cb; c->bin_ctx = ctx; }
void SetConnectionChangedCallback(conductor *c, conn_cb cb, void *ctx) { c->on_conn = cb; c->conn_ctx = ctx; }
void SetVideoSourceChangedCallback(conductor *c, src_cb cb, void *ctx) { c->on_src = cb; c->src_ctx = ctx; }
