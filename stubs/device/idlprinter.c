/*
 * Stand-in for the printer's UI library (/system/usr/lib/libidlprinter.so): the init and cleanup
 * calls succeed; the keypad main loop reads /dev/buttons, hands each byte to the registered button
 * callback and calls the timer callback at its interval (a return of 0 cancels the timer), until
 * idlUIStopMainLoop.
 */
#include <fcntl.h>
#include <poll.h>
#include <time.h>
#include <unistd.h>

typedef int (*TimerCallback)(void *data);
typedef void (*ButtonCallback)(int keycode);

static TimerCallback timer_cb;
static int timer_interval = 1000;
static ButtonCallback button_cb;
static volatile int stop_requested;

int idlInit(void) { return 0; }
int idlInitCommunication(void) { return 0; }
int idlInitUI(void) { return 0; }
int idlCleanupUI(int restartNormalUI) { (void)restartNormalUI; return 0; }
int idlProcessExit(void) { return 0; }
int idlGetShmHandle(void) { return 1; }
int idlInitUIKeypad(void) { return 0; }
int idlCleanupUIKeypad(void) { return 0; }

int idlUIRegisterCallbackTimer(int msInterval, TimerCallback cb) {
    timer_interval = msInterval > 0 ? msInterval : 1;
    timer_cb = cb;
    return 1;
}

int idlUIUnregisterCallbackTimer(int timerId) { (void)timerId; timer_cb = 0; return 0; }
int idlUIRegisterCallbackButton(ButtonCallback cb) { button_cb = cb; return 0; }
int idlUIUnregisterCallbackButton(void) { button_cb = 0; return 0; }
int idlUIStopMainLoop(void) { stop_requested = 1; return 0; }

static long now_ms(void) {
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec * 1000L + ts.tv_nsec / 1000000L;
}

int idlUIMainLoop(void) {
    stop_requested = 0;
    int fd = open("/dev/buttons", O_RDONLY | O_NONBLOCK);
    long next_tick = now_ms() + timer_interval;
    while (!stop_requested) {
        long wait = next_tick - now_ms();
        struct pollfd p = { fd, POLLIN, 0 };
        if (fd >= 0 && poll(&p, 1, wait > 0 ? (int)wait : 0) > 0 && (p.revents & POLLIN)) {
            unsigned char buf[16];
            int n = (int)read(fd, buf, sizeof buf);
            for (int i = 0; i < n; i++)
                if (button_cb) button_cb(buf[i]);
        } else if (fd < 0 && wait > 0) {
            usleep(wait * 1000);
        }
        if (now_ms() >= next_tick) {
            next_tick = now_ms() + timer_interval;
            if (timer_cb && timer_cb(0) == 0) timer_cb = 0;
        }
    }
    if (fd >= 0) close(fd);
    return 0;
}
