// Stand-in for the terminal maker's USB library (USB part) and for the terminal itself.
// Instead of the USB bus, FortWatcher reads usb_devices.txt in the working directory it started
// in, one attached device a line: "USB <ID> <IMEI>" or "USB_DFU <ID>". FortUsbManager keeps the
// parameters written to the terminal in memory.
using FortProtocols;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace FortUsbUtils
{
    public enum FortChanneltype
    {
        USB,
        USB_DFU
    }

    public class FortDevice
    {
        public FortChanneltype Channeltype { get; private set; }

        public string ID { get; private set; }

        public string FortIMEI { get; private set; }

        /// <summary>
        /// The devices file the device was found in.
        /// </summary>
        internal string Source { get; private set; }

        /// <summary>
        /// Reads one line of usb_devices.txt; null when the line is not a device.
        /// </summary>
        internal static FortDevice Parse(string line, string source)
        {
            var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || !Enum.TryParse(parts[0], out FortChanneltype channel) || !Enum.IsDefined(typeof(FortChanneltype), channel))
            {
                return null;
            }

            return new FortDevice { Channeltype = channel, ID = parts[1], FortIMEI = parts.Length > 2 ? parts[2] : string.Empty, Source = source };
        }
    }

    public delegate void UsbDeviceConnectedEventHandler(FortDevice fortDevice);

    public class FortWatcher
    {
        private const string DevicesFile = "usb_devices.txt";

        private Timer timer;

        private string devicesFile;

        private Dictionary<string, FortDevice> attached = new Dictionary<string, FortDevice>();

        public event UsbDeviceConnectedEventHandler DeviceConnected;

        public event UsbDeviceConnectedEventHandler DeviceDisconnected;

        /// <summary>
        /// Devices now attached, by their line.
        /// </summary>
        internal static Dictionary<string, FortDevice> ReadAttached(string devicesFile)
        {
            var devices = new Dictionary<string, FortDevice>();
            if (File.Exists(devicesFile))
            {
                foreach (var line in File.ReadAllLines(devicesFile).Select(l => l.Trim()).Distinct())
                {
                    var device = FortDevice.Parse(line, devicesFile);
                    if (device != null)
                    {
                        devices[line] = device;
                    }
                }
            }
            return devices;
        }

        /// <summary>
        /// Polls on a pool thread, the first time one interval after the start.
        /// </summary>
        public void StartPollTimer(int interval)
        {
            devicesFile = Path.GetFullPath(DevicesFile);
            timer = new Timer(_ => Poll(), null, interval, interval);
        }

        private void Poll()
        {
            if (!Monitor.TryEnter(timer))
            {
                return;
            }
            try
            {
                var now = ReadAttached(devicesFile);
                foreach (var gone in attached.Keys.Except(now.Keys).ToList())
                {
                    DeviceDisconnected?.Invoke(attached[gone]);
                }
                foreach (var added in now.Keys.Except(attached.Keys).ToList())
                {
                    DeviceConnected?.Invoke(now[added]);
                }
                attached = now;
            }
            catch (IOException)
            {
                // The file is being written; the next poll reads it again.
            }
            finally
            {
                Monitor.Exit(timer);
            }
        }
    }

    /// <summary>
    /// The terminal on USB: connects while its device is attached and keeps the parameters
    /// written to it.
    /// </summary>
    public class FortUsbManager : FortManager
    {
        private readonly FortDevice device;

        private readonly Dictionary<VarId, VarIdClass> parameters = new Dictionary<VarId, VarIdClass>();

        private bool connected;

        public FortUsbManager(FortDevice device)
        {
            this.device = device;
        }

        public override bool Connect()
        {
            connected = FortWatcher.ReadAttached(device.Source).Values.Any(d => d.Channeltype == FortChanneltype.USB && d.ID == device.ID);
            return connected;
        }

        public override void Disconnect()
        {
            connected = false;
        }

        public override void Dispose()
        {
            Disconnect();
        }

        public override VarIdClass GetParamValue(VarId id)
        {
            lock (parameters)
            {
                return connected && parameters.TryGetValue(id, out var value) ? value : null;
            }
        }

        public override bool SetParamValue(VarIdClass value)
        {
            lock (parameters)
            {
                if (connected)
                {
                    parameters[value.Id] = value;
                }
                return connected;
            }
        }

        public override void Reset()
        {
            Console.WriteLine("Терминал " + device.FortIMEI + " перезагружается");
        }
    }
}
