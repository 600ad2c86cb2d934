/*
 * Stand-in for the printer's configuration library (/system/usr/lib/libwebsupport.so): answers the
 * serial number from $PRINTER_SERIAL and the configuration number from $PRINTER_CONFIG, by default
 * those of a PM42.
 */
#include <stdlib.h>
#include <string.h>

static int copy_value(const char *name, const char *fallback, char *buf, int size) {
    const char *value = getenv(name);
    if (!value || !*value) value = fallback;
    if (size <= 0) return -1;
    strncpy(buf, value, size - 1);
    buf[size - 1] = 0;
    return 0;
}

int wsCfgInit(const char *user, const char *password) { (void)user; (void)password; return 1; }
void wsShmInit(void) {}
int wsCfgCleanup(int handle, const char *user, const char *password) { (void)handle; (void)user; (void)password; return 0; }
void wsShmCleanup(void) {}
int wsShmGetPrinterConfigNum(int handle, char *buf, int size) { (void)handle; return copy_value("PRINTER_CONFIG", "PM42A11000000020", buf, size); }
int wsShmGetPrinterSerialNum(int handle, char *buf, int size) { (void)handle; return copy_value("PRINTER_SERIAL", "0000123456", buf, size); }
