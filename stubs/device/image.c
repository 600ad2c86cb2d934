/*
 * Stand-in for the printer's image library (/system/usr/lib/libimage.so.0.0.0): imgInstallImage
 * succeeds (0) for a readable file and fails (-1) otherwise.
 */
#include <unistd.h>

int imgInstallImage(const char *filePath) { return filePath && access(filePath, R_OK) == 0 ? 0 : -1; }
