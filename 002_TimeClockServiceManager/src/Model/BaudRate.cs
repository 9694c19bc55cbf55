/*
 * Lists serial port speeds. Each member's value equals its rate in bits per second, so
 * (int)BaudRate.BR9600 is 9600. default(BaudRate) is 0, which matches no member.
 */
using System.Net.NetworkInformation;

// Model
namespace TimeClockServiceManager.Model
{
    public enum BaudRate
    {
        /// <summary>
        /// Определяет скорость порта 300 бит/с.
        /// </summary>
        BR300 = 300,
        BR600 = 600,
        BR1200 = 1200,
        BR2400 = 2400,
        BR4800 = 4800,
        BR9600 = 9600,
        BR19200 = 19200,
        BR28800 = 28800,
        BR38400 = 38400,
        BR56000 = 56000,
        BR57600 = 57600,
        BR115200 = 115200

    }
}
