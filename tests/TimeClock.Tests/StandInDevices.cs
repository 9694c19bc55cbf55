using System;
using System.IO;
using System.Linq;
using TimeClockService.Data;

namespace TimeClock.Tests
{
    /// <summary>
    /// Folders of the zkemkeeper stand-in: each test makes its own device under one root.
    /// </summary>
    public static class StandInDevices
    {
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "timeclock-devices-" + Guid.NewGuid().ToString("N"));

        static StandInDevices()
        {
            Environment.SetEnvironmentVariable("ZKEM_DEVICES", Root);
        }

        /// <summary>
        /// A TCP/IP device at host:4370 whose folder holds the given files (name, then lines).
        /// </summary>
        public static Device TcpIp(string host, bool tft, params string[][] files)
        {
            string folder = Path.Combine(Root, host + "_4370");
            Directory.CreateDirectory(folder);
            if (tft)
            {
                File.WriteAllText(Path.Combine(folder, "tft"), "");
            }

            foreach (string[] file in files)
            {
                File.WriteAllLines(Path.Combine(folder, file[0]), file.Skip(1));
            }

            return new Device(host, new TcpIpConnection { IpOrHost = host }, 4370, 1) { ID = 1, TimeZoneId = "UTC" };
        }

        public static string[] Read(Device device, string file)
        {
            string path = Path.Combine(Root, ((TcpIpConnection)device.Connection).IpOrHost + "_4370", file);
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }
    }
}
