/*
 * Stand-in for the native WebRTC library "NativeRTC" that NativeRTCBridge/NativeInterop.cs
 * declares. It is not a media engine. An offer names its process, its conductor and a 127.0.0.1
 * port the offering conductor listens on. The answering conductor joins the offering one directly
 * when both are in one process; else it connects to that port, and the TCP link carries the data
 * channel's text and binary messages and, from the offering side, the frames of its source (a plain
 * generated BGRA picture, as the thumbnails are). Frames pushed in are accepted and dropped; audio is
 * silent. Devices are one screen, one microphone and one speaker, and every device permission is
 * granted. Built with gcc by NativeRTCBridge/NativeRTCBridge.csproj (libNativeRTC.so).
 */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

typedef void (*ice_cb)(void *ctx, const char *mid, int mline, const char *sdp);
typedef void (*sdp_cb)(void *ctx, const char *sdp);
typedef void (*data_cb)(void *ctx, const char *msg);
typedef void (*bin_cb)(void *ctx, const void *data, int size);
typedef void (*conn_cb)(void *ctx, int type, int value);
typedef void (*src_cb)(void *ctx, int oldType, int newType, int srcType, int srcIndex);
typedef void (*frame_cb)(void *ctx, const void *bgra, int width, int height);

/* Messages on a TCP link: 1 byte kind, 4 bytes length (network order), then the payload. */
enum { MSG_TEXT = 1, MSG_BINARY = 2, MSG_FRAME = 3 };
#define FRAME_W 320
#define FRAME_H 180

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
    frame_cb on_frame; void *frame_ctx;
    int listen_fd, sock;  /* the TCP link to a conductor of another process; -1 when none */
    int stopping, link_up;
    pthread_t link_thread, frame_thread;
    int has_link_thread, has_frame_thread;
    pthread_mutex_t send_lock;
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
    c->listen_fd = c->sock = -1;
    pthread_mutex_init(&c->send_lock, NULL);
    pthread_mutex_lock(&lock);
    c->id = next_id++;
    for (int i = 0; i < MAX_CONDUCTORS; i++)
        if (!all[i]) { all[i] = c; break; }
    pthread_mutex_unlock(&lock);
    return c;
}

static void close_link(conductor *c, int release);

void Destroy(conductor *c)
{
    close_link(c, 1);
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_CONDUCTORS; i++) {
        if (all[i] == c) all[i] = NULL;
        else if (all[i] && all[i]->peer == c) all[i]->peer = NULL;
    }
    pthread_mutex_unlock(&lock);
    pthread_mutex_destroy(&c->send_lock);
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

/* "standin-<kind>:<process>:<conductor>[:<port>]"; the fields not found stay 0. */
static void sdp_parse(const char *sdp, const char *kind, int *pid, int *id, int *port)
{
    char prefix[32];
    *pid = *id = *port = 0;
    snprintf(prefix, sizeof prefix, "standin-%s:", kind);
    if (sdp && strncmp(sdp, prefix, strlen(prefix)) == 0)
        sscanf(sdp + strlen(prefix), "%d:%d:%d", pid, id, port);
}

static void link_opened(conductor *c)
{
    /* type 0: ICE connection state, 2 = connected; type 1: data channel state, 1 = open */
    if (c->on_conn) { c->on_conn(c->conn_ctx, 0, 2); c->on_conn(c->conn_ctx, 1, 1); }
}

static int send_msg(conductor *c, int kind, const void *head, int head_len, const void *data, int len)
{
    unsigned char hdr[5];
    uint32_t n = htonl((uint32_t)(head_len + len));
    int ok = 1;
    hdr[0] = (unsigned char)kind;
    memcpy(hdr + 1, &n, 4);
    pthread_mutex_lock(&c->send_lock);
    ok = c->sock >= 0 && send(c->sock, hdr, 5, MSG_NOSIGNAL) == 5
        && (head_len == 0 || send(c->sock, head, head_len, MSG_NOSIGNAL) == head_len);
    for (int sent = 0; ok && sent < len; ) {
        ssize_t r = send(c->sock, (const char *)data + sent, len - sent, MSG_NOSIGNAL);
        if (r <= 0) ok = 0; else sent += r;
    }
    pthread_mutex_unlock(&c->send_lock);
    return ok;
}

static int recv_all(int fd, void *buf, size_t len)
{
    for (size_t got = 0; got < len; ) {
        ssize_t r = recv(fd, (char *)buf + got, len - got, 0);
        if (r <= 0) return 0;
        got += r;
    }
    return 1;
}

static unsigned char *picture(int srcId, int srcType, int w, int h);

/* The offering side sends a frame of its source twice a second while the link is up. */
static void *frame_loop(void *arg)
{
    conductor *c = arg;
    while (c->link_up) {
        unsigned char *px = picture(c->src_index, c->src_type, FRAME_W, FRAME_H);
        uint32_t size[2] = { htonl(FRAME_W), htonl(FRAME_H) };
        int ok = send_msg(c, MSG_FRAME, size, sizeof size, px, FRAME_W * FRAME_H * 4);
        free(px);
        if (!ok) break;
        usleep(500 * 1000);
    }
    return NULL;
}

/* Reads the link until it closes; the offering side first waits for the answering side to connect. */
static void *link_loop(void *arg)
{
    conductor *c = arg;
    if (c->sock < 0) {
        int fd = accept(c->listen_fd, NULL, NULL);
        if (fd < 0 || c->stopping) { if (fd >= 0) close(fd); return NULL; }
        c->sock = fd;
        c->link_up = 1;
        c->has_frame_thread = pthread_create(&c->frame_thread, NULL, frame_loop, c) == 0;
    }
    link_opened(c);
    unsigned char hdr[5];
    while (recv_all(c->sock, hdr, 5)) {
        uint32_t n;
        memcpy(&n, hdr + 1, 4);
        n = ntohl(n);
        char *buf = malloc(n + 1);
        if (!buf || !recv_all(c->sock, buf, n)) { free(buf); break; }
        buf[n] = 0;
        if (hdr[0] == MSG_TEXT && c->on_data) c->on_data(c->data_ctx, buf);
        else if (hdr[0] == MSG_BINARY && c->on_bin) c->on_bin(c->bin_ctx, buf, (int)n);
        else if (hdr[0] == MSG_FRAME && n >= 8 && c->on_frame) {
            uint32_t size[2];
            memcpy(size, buf, 8);
            int w = ntohl(size[0]), h = ntohl(size[1]);
            if ((uint32_t)w * h * 4 + 8 == n) c->on_frame(c->frame_ctx, buf + 8, w, h);
        }
        free(buf);
    }
    c->link_up = 0;
    if (!c->stopping && c->on_conn) c->on_conn(c->conn_ctx, 1, 0);
    return NULL;
}

/* Ends the link; its threads and sockets are released (release) only once no callback can be
   running, as Stop may be called from within one. */
static void close_link(conductor *c, int release)
{
    c->stopping = 1;
    c->link_up = 0;
    if (c->listen_fd >= 0) shutdown(c->listen_fd, SHUT_RDWR);
    if (c->sock >= 0) shutdown(c->sock, SHUT_RDWR);
    if (!release) return;
    if (c->has_link_thread) { pthread_join(c->link_thread, NULL); c->has_link_thread = 0; }
    if (c->has_frame_thread) { pthread_join(c->frame_thread, NULL); c->has_frame_thread = 0; }
    if (c->listen_fd >= 0) { close(c->listen_fd); c->listen_fd = -1; }
    if (c->sock >= 0) { close(c->sock); c->sock = -1; }
}

int InitializePeerConnection(conductor *c) { return 1; }

void CreateOffer(conductor *c)
{
    struct sockaddr_in addr = { .sin_family = AF_INET, .sin_addr.s_addr = htonl(INADDR_LOOPBACK) };
    socklen_t len = sizeof addr;
    int port = 0;
    if (c->listen_fd < 0) {
        c->listen_fd = socket(AF_INET, SOCK_STREAM, 0);
        if (c->listen_fd >= 0 && bind(c->listen_fd, (struct sockaddr *)&addr, sizeof addr) == 0 && listen(c->listen_fd, 1) == 0
            && getsockname(c->listen_fd, (struct sockaddr *)&addr, &len) == 0)
            c->has_link_thread = pthread_create(&c->link_thread, NULL, link_loop, c) == 0;
    }
    if (c->has_link_thread) port = ntohs(addr.sin_port);
    char sdp[96];
    snprintf(sdp, sizeof sdp, "standin-offer:%d:%d:%d", (int)getpid(), c->id, port);
    if (c->on_offer) c->on_offer(c->offer_ctx, sdp);
    if (c->on_ice) c->on_ice(c->ice_ctx, "0", 0, "candidate:standin 127.0.0.1");
}

/* The answering side: it joins the offering conductor in this process, else connects to its port. */
void OnOfferRequest(conductor *c, const char *sdp)
{
    int pid, id, port;
    sdp_parse(sdp, "offer", &pid, &id, &port);
    conductor *p = pid == (int)getpid() ? find(id) : NULL;
    int fd = -1;
    if (!p) {
        struct sockaddr_in addr = { .sin_family = AF_INET, .sin_port = htons((uint16_t)port), .sin_addr.s_addr = htonl(INADDR_LOOPBACK) };
        fd = port > 0 ? socket(AF_INET, SOCK_STREAM, 0) : -1;
        if (fd >= 0 && connect(fd, (struct sockaddr *)&addr, sizeof addr) != 0) { close(fd); fd = -1; }
        if (fd < 0) { if (c->on_failure) c->on_failure(c->failure_ctx, "unknown offer"); return; }
    }
    char answer[64];
    snprintf(answer, sizeof answer, "standin-answer:%d:%d", (int)getpid(), c->id);
    c->peer = p;
    if (c->on_answer) c->on_answer(c->answer_ctx, answer);
    if (fd >= 0) {
        c->sock = fd;
        c->link_up = 1;
        c->has_link_thread = pthread_create(&c->link_thread, NULL, link_loop, c) == 0;
    }
}

/* The offering side gets the answer: an answer from this process connects both ends at once; the
   link to another process opens when that side connects. */
void OnOfferReply(conductor *c, const char *type, const char *sdp)
{
    int pid, id, port;
    sdp_parse(sdp, "answer", &pid, &id, &port);
    conductor *p = pid == (int)getpid() ? find(id) : NULL;
    if (p && p->peer == c) connect_pair(c, p);
    else if (pid == 0 && c->on_failure) c->on_failure(c->failure_ctx, "unknown answer");
}

int AddIceCandidate(conductor *c, const char *mid, int mline, const char *sdp) { return 1; }
void AddServerConfig(conductor *c, const char *uri, const char *user, const char *pwd) {}
void ProcessMessages(conductor *c, int delay) {}

void Stop(conductor *c)
{
    close_link(c, 0);
    conductor *p = c->peer;
    c->peer = NULL;
    if (p && p->peer == c) {
        p->peer = NULL;
        if (p->on_conn) p->on_conn(p->conn_ctx, 1, 0);
    }
    if (c->on_conn) c->on_conn(c->conn_ctx, 1, 0);
}

void CreateDataChannel(conductor *c, const char *label) { c->channel = 1; }
int IsDataChannelOpen(conductor *c) { return c->link_up || (c->peer != NULL && c->peer->peer == c); }
uint64_t GetDataChannelBufferedAmount(conductor *c) { return 0; }

void DataChannelSendText(conductor *c, const char *text)
{
    if (c->link_up) { send_msg(c, MSG_TEXT, NULL, 0, text, (int)strlen(text)); return; }
    conductor *p = c->peer;
    if (p && p->peer == c && p->on_data) p->on_data(p->data_ctx, text);
}

void DataChannelSendData(conductor *c, const void *data, int length)
{
    if (c->link_up) { send_msg(c, MSG_BINARY, NULL, 0, data, length); return; }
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

/* A BGRA picture: a gradient whose hue follows the source, so sources look different. */
static unsigned char *picture(int srcId, int srcType, int w, int h)
{
    unsigned char *px = malloc((size_t)w * h * 4);
    for (int y = 0; y < h; y++)
        for (int x = 0; x < w; x++) {
            unsigned char *p = px + (y * w + x) * 4;
            p[0] = (unsigned char)(x * 255 / w);
            p[1] = (unsigned char)(y * 255 / h);
            p[2] = (unsigned char)(srcId * 37 + srcType * 91);
            p[3] = 255;
        }
    return px;
}

void *GetVideoThumbnail(conductor *c, int srcId, int srcType, int *width, int *height, int *stride)
{
    *width = 160; *height = 90; *stride = 160 * 4;
    return picture(srcId, srcType, 160, 90);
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
void SetRemoteFrameCallback(conductor *c, frame_cb cb, void *ctx) { c->on_frame = cb; c->frame_ctx = ctx; }
