/* Stand-in for the printer's health manager (/system/usr/lib/libsyshealthmgr.so): events are accepted. */
int shmSetEvent(int handle, int eventCode, int value) { (void)handle; (void)eventCode; (void)value; return 0; }
