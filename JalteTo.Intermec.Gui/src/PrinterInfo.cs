/*
 * Reads printer identity once at startup. Init loads the firmware version from a system file and
 * opens a session with the native web-support library. It reads the serial and configuration
 * numbers through shared-memory calls, then tears the session down and logs the results. The
 * static properties stay null until Init has run, so PrinterModel and every other reader must come
 * after it. How the configuration number is decoded depends on whether the firmware version parses
 * as 10.17 or later.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using JalteTo.Logs;

namespace JalteTo.Intermec.Gui
{
    public static class PrinterInfo
    {
        public static string SerialNumber { get; private set; }
        public static string ConfigurationNumber { get; private set; }
        public static string FirmwareVersion { get; private set; }
        public static bool FirmwareVersion_Late1017 { get; private set; }
        /// <summary>
        /// PM42 is tested before PM because a number starting with PM42 also starts with PM; any
        /// other prefix falls through to PC_PD.
        /// </summary>
        public static PrinterModels PrinterModel
        {
            get
            {
                if (ConfigurationNumber.StartsWith("PM42"))
                    return PrinterModels.PM42;
                if (ConfigurationNumber.StartsWith("PM"))
                    return PrinterModels.PM;
                return PrinterModels.PC_PD;
            }
        }

        [DllImport("/system/usr/lib/libwebsupport.so")]
        private static extern int wsCfgInit(string userName, string password);
        [DllImport("/system/usr/lib/libwebsupport.so")]
        private static extern void wsShmInit();
        [DllImport("/system/usr/lib/libwebsupport.so")]
        private static extern int wsCfgCleanup(int handle, string userName, string password);
        [DllImport("/system/usr/lib/libwebsupport.so")]
        private static extern void wsShmCleanup();
        [DllImport("/system/usr/lib/libwebsupport.so")]
        private static extern int wsShmGetPrinterConfigNum(int handle, IntPtr buf,int bufSize);
        [DllImport("/system/usr/lib/libwebsupport.so")]
        private static extern int wsShmGetPrinterSerialNum(int handle, IntPtr buf,int bufSize);
        [DllImport("/system/usr/lib/libwebsupport.so")]
        private static extern int wsGetProductName(int handle, IntPtr buf,int bufSize);

        /// <summary>
        /// Needs exactly three dot-separated parts and skips the first character of the first part.
        /// "x10.17.2" gives major 10, minor 17 and true; "x10.16.9" gives false; "x11.0.0" gives
        /// true. A one-character first part leaves an empty string, which fails to parse and
        /// returns false.
        /// </summary>
        private static bool IsFirmwareVersion_Late1017(string firmware)
        {
            var parts = firmware.Split('.');
            if (parts.Length != 3)
                return false;
            var firstPart = parts[0];
            if (firstPart.Length < 1)
                return false;
            int major;
            if (!int.TryParse(firstPart.Substring(1), out major))
                return false;
            int minor;
            if (!int.TryParse(parts[1], out minor))
                return false;
            return major > 10 || (major == 10 && minor >= 17);
        }

        /// <summary>
        /// Copies the whole buffer and decodes UTF-8 up to the first zero byte; if none of the
        /// bufSize bytes is zero, First throws InvalidOperationException.
        /// </summary>
        private static string GetConfigNumber_Late1017(IntPtr buf, int bufSize)
        {
            byte[] arr_buf = new byte[bufSize];
            Marshal.Copy(buf, arr_buf, 0, bufSize);
            var end = Enumerable.Range(0, bufSize).First(idx => arr_buf[idx] == 0);
            return System.Text.Encoding.UTF8.GetString(arr_buf, 0, end);
        }

        private static string GetConfigNumber(IntPtr buf, int bufSize)
        {
            return Marshal.PtrToStringAuto(buf);
        }

        private static string GetMacAddress()
        {
            // Logs and rethrows, so an unreadable address file makes Init fail.
            try
            {
                return System.IO.File.ReadAllText("/sys/class/net/eth0/address").Trim();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Can't get MAC-address");
                throw;
            }
        }

        public static void Init()
        {
            FirmwareVersion = System.IO.File.ReadAllText("/etc/version").Replace("\n", string.Empty);
            FirmwareVersion_Late1017 = IsFirmwareVersion_Late1017(FirmwareVersion);
            var handle = wsCfgInit("user", null);
            wsShmInit();
            byte[] testBuf = new byte[1];
            var buf = Marshal.AllocHGlobal(128);
            // The buffer is zero-filled before each native call, so a result shorter than 128
            // bytes ends in a zero terminator.
            Marshal.Copy(new byte[128], 0, buf, 128);
            wsShmGetPrinterSerialNum(handle,buf,128);
            Marshal.Copy(buf, testBuf, 0, 1);
            // A first byte of 255 is treated as an unset serial number, and the eth0 MAC address
            // prefixed with "MAC:" is used instead.
            if (testBuf[0] == 255)
            {
                Marshal.FreeHGlobal(buf);
                Logger.Warning("Bad printer serial number");
                var mac = GetMacAddress();
                SerialNumber = "MAC:" + mac;
            }
            else
            {
                var str = Marshal.PtrToStringAuto(buf);
                Marshal.FreeHGlobal(buf);
                SerialNumber = str;
            }
            buf = Marshal.AllocHGlobal(128);
            Marshal.Copy(new byte[128], 0, buf, 128);
            wsShmGetPrinterConfigNum(handle, buf, 128);
            var configNumber =
                FirmwareVersion_Late1017 ? GetConfigNumber_Late1017(buf, 128) : GetConfigNumber(buf, 128);
            Marshal.FreeHGlobal(buf);
            ConfigurationNumber = configNumber;
            // Cleanup runs in reverse order of initialisation: shared memory first, then the
            // configuration session, using the same user name it was opened with.
            wsShmCleanup();
            wsCfgCleanup(handle, "user", null);
            Logger.Trace("SerialNumber: " + SerialNumber);
            Logger.Trace("ConfigurationNumber: " + ConfigurationNumber);
            Logger.Trace("FirmwareVersion: " + FirmwareVersion);
        }

    }
}
