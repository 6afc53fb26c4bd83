/*
 * Tracks one USB-attached Fort device at a time and offers parameter reads, writes and reset on
 * it. A FortWatcher polls from construction. Its connect handler removes itself, sorts the device
 * by channel type and, for a normal USB device, opens a FortUsbManager and records the IMEI. The
 * disconnect handler subscribes the connect handler again and clears the state, so at most one
 * device is taken on between disconnects. Every parameter call checks that a manager exists and
 * that ConnectionType is Fort112, and returns false otherwise. Messages go out through LogAdded
 * with a colour.
 */
using FortProtocols;
using FortUsbUtils;
using FortUtils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace WifiUpdater
{
    public class CurrentConnection
    {
        public FortUtils.FortType FortType;

        /// <summary>
        /// Set only by the watcher handlers. Fort112 means fortTerminal connected successfully,
        /// DFUConnection means no manager was made, and every parameter call is gated on Fort112.
        /// </summary>
        public ConnectionType ConnectionType { get; private set; }

        private FortWatcher fortWatcher = new FortWatcher();

        /// <summary>
        /// Assigned in DeviceUsbConnect even when Connect fails and not nulled on dispose, so a
        /// non-null value alone does not mean a live connection; callers therefore also check
        /// ConnectionType.
        /// </summary>
        private FortManager fortTerminal;

        /// <summary>
        /// Set after a successful connect and cleared on a USB disconnect. The disconnect handler
        /// compares against it to ignore other devices.
        /// </summary>
        public string Imei { get; set; }

        public event EventHandler<Tuple<string, Color>> LogAdded;

        public CurrentConnection()
        {
            this.fortWatcher.DeviceConnected += new UsbDeviceConnectedEventHandler(this.FortWatcher_DeviceConnected);
            this.fortWatcher.DeviceDisconnected += new UsbDeviceConnectedEventHandler(this.FortWatcher_DeviceDisconnected);
            // Polling starts at once, so the handlers may fire before a listener subscribes to
            // LogAdded; AddToLog drops messages raised then, since it invokes with a null check.
            this.fortWatcher.StartPollTimer(500);
        }

        public void Close()
        {
            // The watcher has no stop here, so its events are let go and polling finds no handler.
            this.fortWatcher.DeviceConnected -= new UsbDeviceConnectedEventHandler(this.FortWatcher_DeviceConnected);
            this.fortWatcher.DeviceDisconnected -= new UsbDeviceConnectedEventHandler(this.FortWatcher_DeviceDisconnected);

            try
            {
                if (this.fortTerminal != null)
                {
                    // Only a normal USB connection holds a live manager to disconnect and dispose.
                    // DFU mode never creates one.
                    if (ConnectionType == ConnectionType.Fort112)
                    {
                        this.fortTerminal.Disconnect();
                        this.fortTerminal.Dispose();
                    }
                }                   
            }
            catch (Exception ex)
            {
                this.AddToLog(ex.ToString());
            }            
        }

        private void FortWatcher_DeviceConnected(FortDevice fortDevice)
        {
            // Unsubscribing first means later devices are ignored until a disconnect re-arms the
            // handler. That also holds when the USB connect below fails or the DFU device is
            // rejected, and in those cases ConnectionType keeps its old value.
            this.fortWatcher.DeviceConnected -= new UsbDeviceConnectedEventHandler(FortWatcher_DeviceConnected);

            switch (fortDevice.Channeltype)
            {
                case FortChanneltype.USB_DFU:

                    // Any ID other than this one is labelled ARTERY and rejected below.
                    var dfu = fortDevice.ID == "00000000010C" ? "STM" : "ARTERY";
                    this.AddToLog("Подключилось устройство в DFU-режиме (" + dfu + ")");

                    if (dfu != "STM")
                    {
                        this.AddToLog("Поддерживается работа только с серией FORT-114WIFI", Color.Red);
                        return;
                    }

                    this.ConnectionType = ConnectionType.DFUConnection;
                    return;

                case FortChanneltype.USB:

                    if (DeviceUsbConnect(fortDevice))
                    {
                        this.ConnectionType = ConnectionType.Fort112;
                        return;
                    }

                    this.AddToLog("Не удалось подключиться к устройству " + fortDevice.FortIMEI.ToString(), Color.Red);
                    return;
            }          
        }

        private void FortWatcher_DeviceDisconnected(FortDevice fortDevice)
        {
            // While a terminal is connected, only its own removal counts; other devices were never
            // handled.
            if (this.ConnectionType == ConnectionType.Fort112 && fortDevice.FortIMEI.ToString() != this.Imei)
            {
                return;
            }

            // This re-arms connect detection, once even after several disconnects in a row.
            fortWatcher.DeviceConnected -= new UsbDeviceConnectedEventHandler(FortWatcher_DeviceConnected);
            fortWatcher.DeviceConnected += new UsbDeviceConnectedEventHandler(FortWatcher_DeviceConnected);
            
            switch (fortDevice.Channeltype)
            {
                case FortChanneltype.USB_DFU:
                    this.AddToLog("Отключилось устройство в DFU-режиме");
                    this.ConnectionType = ConnectionType.Disconnected;
                    return;
                    
                case FortChanneltype.USB:
                    this.ConnectionType = ConnectionType.Disconnected;
                    // The manager is disposed but stays in fortTerminal; the Disconnected state
                    // keeps later calls from reaching it.
                    this.fortTerminal?.Dispose();
                    this.AddToLog("Отключилось устройство, IMEI - " + this.Imei);
                    this.Imei = string.Empty;
                    return;
            }
        }

        public bool DeviceUsbConnect(FortDevice fortDevice)
        {
            this.fortTerminal = new FortUsbManager(fortDevice);
            // On failure the new manager stays in fortTerminal and false is returned, so the
            // caller logs the failure and ConnectionType is not changed.
            if (this.fortTerminal.Connect())
            {
                var imei = fortDevice.FortIMEI.ToString();
                this.AddToLog("Подключилось устройство, IMEI - " + imei);
                Imei = imei;

                // A bad IMEI is only logged, and the connection is still reported as successful.
                if (IMEIisEmptyOrNull(imei))
                {
                    this.AddToLog("Wrong IMEI: " + imei + "!!!", Color.Red);
                }

                return true;
            }

            return false;
        }

        public static bool IMEIisEmptyOrNull(string s)
        {
            // An empty string or one made only of zeros counts as invalid; for example "000" gives
            // true and "0010" gives false.
            return s.Length == 0 || s.All(ch => ch == '0');
        }

        public bool ReadParamText(VarId param, out string paramValue)
        {
            // An empty string is left in paramValue when the method returns false.
            paramValue = "";

            if (this.fortTerminal != null && ConnectionType == ConnectionType.Fort112)
            {
                var f = this.fortTerminal.GetParamValue(param);
                if (f != null)
                {
                    paramValue = f.GetTextViewOfData();
                    return true;
                } 
            }

            return false;
        }

        public bool ReadParamUint(VarId param, out uint paramValue)
        {
            // uint.MaxValue is left in paramValue when the method returns false, either because
            // nothing is connected or because the manager returned no value.
            paramValue = uint.MaxValue;

            if (this.fortTerminal != null && ConnectionType == ConnectionType.Fort112)
            {
                var f = this.fortTerminal.GetParamValue(param);
                if (f != null)
                {
                    paramValue = f.GetUIntData();
                    return true;
                }
            }

            return false;
        }

        public bool SetParamValue(VarId param, List<byte> bytes)
        {
            if (this.fortTerminal != null && ConnectionType == ConnectionType.Fort112)
            {
                var f = new VarIdClass(param);
                f.SetByteArrayData(bytes);

                // The manager's write result is passed straight back. A false from this method can
                // therefore mean either a failed write or no Fort112 connection.
                return fortTerminal.SetParamValue(f);
            }

            return false;
        }

        public bool SetParamValue(VarId param, uint value)
        {
            if (this.fortTerminal != null && ConnectionType == ConnectionType.Fort112)
            {
                var f = new VarIdClass(param);
                f.SetUIntValue(value);

                return fortTerminal.SetParamValue(f);
            }

            return false;
        }

        public bool SetParamValue(VarId param, string value)
        {
            if (this.fortTerminal != null && ConnectionType == ConnectionType.Fort112)
            {
                var f = new VarIdClass(param);
                f.SetStringData(value);

                return fortTerminal.SetParamValue(f);
            }

            return false;
        }

        public async Task<bool> SetParamValueAsync(VarId param, List<byte> bytes)
        {
            // Same guard as the synchronous overloads; when not connected the task completes with
            // false without any device call.
            if (this.fortTerminal != null && ConnectionType == ConnectionType.Fort112)
            {
                var f = new VarIdClass(param);
                f.SetByteArrayData(bytes);

                return await fortTerminal.SetParamValueAsync(f);
            }

            return false;
        }

        public async Task<bool> SetParamValueAsync(VarId param, uint value)
        {
            if (this.fortTerminal != null && ConnectionType == ConnectionType.Fort112)
            {
                var f = new VarIdClass(param);
                f.SetUIntValue(value);

                return await fortTerminal.SetParamValueAsync(f);
            }

            return false;
        }

        public void Reset()
        {
            // Does nothing unless a normal USB connection is active, so a DFU device is never
            // reset through here.
            if (this.fortTerminal != null && ConnectionType == ConnectionType.Fort112)
            {
                this.fortTerminal.Reset();
            }
        }

        private void AddToLog(string message, Color? color = null)
        {
            // A null colour defaults to the system control text colour, so listeners always
            // receive a concrete Color.
            color = color ?? Color.FromKnownColor(KnownColor.ControlText);

            this.LogAdded?.Invoke(this, new Tuple<string, Color>(message, color.Value));
        }
    }
}
