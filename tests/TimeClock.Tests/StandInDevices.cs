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
            Create(host + "_4370", tft, files);
            return new Device(host, new TcpIpConnection { IpOrHost = host }, 4370, 1) { ID = 1, TimeZoneId = "UTC" };
        }

        /// <summary>
        /// A serial device on COM port number comPort.
        /// </summary>
        public static Device Serial(ushort comPort, params string[][] files)
        {
            Create("COM" + comPort, false, files);
            return new Device("COM" + comPort, new SerialConnection { BaudRate = SerialConnection.BaudRates.BR9600 }, comPort, 1) { ID = 1, TimeZoneId = "UTC" };
        }

        private static void Create(string name, bool tft, string[][] files)
        {
            string folder = Path.Combine(Root, name);
            Directory.CreateDirectory(folder);
            if (tft)
            {
                File.WriteAllText(Path.Combine(folder, "tft"), "");
            }

            foreach (string[] file in files)
            {
                File.WriteAllLines(Path.Combine(folder, file[0]), file.Skip(1));
            }
        }

        public static string[] Read(Device device, string file)
        {
            string name = device.Connection is TcpIpConnection tcpIp ? tcpIp.IpOrHost + "_4370" : "COM" + device.Port;
            string path = Path.Combine(Root, name, file);
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }
    }
}
