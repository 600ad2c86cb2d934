/*
 * Builds the list of HID devices from the Linux sysfs tree. For each entry under
 * /sys/bus/hid/devices, it reads the name and id from the uevent file and collects the linked tty
 * nodes as /dev paths. Entries that share an id are merged into one device whose port list grows.
 * An entry that fails to read is logged and skipped, while a failure to list the root directory
 * throws to the caller.
 */
using JalteTo.Logs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace JalteTo.Intermec.Scanner
{
    public static class HIDInputDeviceEnumerator
    {
        const string PortPrefix = @"/dev/";
        const string DevicesDirectory = @"/sys/bus/hid/devices";
        const string TTYPrefix = "tty:";

        public static HIDInputDevice[] GetDevices()
        {
            List<HIDInputDevice> devices = new List<HIDInputDevice>();

            var devs = Directory.GetDirectories(DevicesDirectory);
            foreach (var device in devs)
            {
                try
                {
                    var newDevice = new HIDInputDevice();

                    using (StreamReader sr = new StreamReader(device + "/uevent", System.Text.Encoding.UTF8))
                    {
                        for (; ; )
                        {
                            string line = sr.ReadLine();
                            if (line == null)
                            {
                                break;
                            }

                            // Keys are matched at the start of the line and Replace strips the
                            // prefix; a later line with the same key overwrites the earlier value.
                            if (line.StartsWith("HID_NAME="))
                            {
                                newDevice.Name = line.Replace("HID_NAME=", "");
                            }
                            else if (line.StartsWith("HID_ID="))
                            {
                                newDevice.Id = line.Replace("HID_ID=", "");
                            }

                        }

                        var portDirs = Directory.GetDirectories(device);

                        // A subdirectory named tty:ttyUSB0, for example, becomes /dev/ttyUSB0, and
                        // other names are dropped. The query runs only when ToArray is called
                        // below.
                        var devicePortCandidates = portDirs.Select(d =>
                        {
                            var candidate = new DirectoryInfo(d);

                            return candidate.Name;
                        }).Where(devicePortCandidate => devicePortCandidate.StartsWith(TTYPrefix)).Select(devicePortCandidate => PortPrefix + devicePortCandidate.Substring(TTYPrefix.Length));

                        var ttyFolder = Path.Combine(device, "tty");

                        if (Directory.Exists(ttyFolder))
                        {
                            // Each entry under the tty subfolder is taken as a device node name,
                            // so tty/ttyS1 gives /dev/ttyS1.
                            devicePortCandidates = devicePortCandidates.Concat(Directory.GetDirectories(ttyFolder).Select(d =>
                             {
                                 var newDir = new DirectoryInfo(d);
                                 return newDir.Name;
                             }).Select(d => PortPrefix + d));
                        }

                        var ports = devicePortCandidates.ToArray();

                        newDevice.Ports = ports;
                    }

                    // Devices are matched by Id only. Two entries without HID_ID both have a null
                    // Id and are merged too. Port lists are appended without removing duplicates.
                    var foundDevice = devices.FirstOrDefault(dev => dev.Id == newDevice.Id);
                    if (foundDevice == null)
                    {
                        devices.Add(newDevice);
                    }
                    else
                    {
                        foundDevice.Ports = foundDevice.Ports.Concat(newDevice.Ports).ToArray();
                    }
                }
                catch (Exception e)
                {
                    Logger.Warning("Error on getting deivce information (" + device + "). Exception: " + e.ToString());
                }
            }
            Logger.Trace($"discovered HID devices: \r\n" + string.Join("\r\n", devices.Select(x => x.ToString()).ToArray()));
            return devices.ToArray();
        }
    }
}
