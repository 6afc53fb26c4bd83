/*
 * Integration tests that run the terminal connection and the main form against a TerminalBench,
 * which simulates devices being plugged in and removed. Each test plugs device descriptions into
 * the bench, then polls the collected log messages or the connection state until the expected
 * outcome appears. Log events arrive on other threads, so every access to the shared log list is
 * locked.
 */
using FortProtocols;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace WifiUpdater.Tests
{
    public class TerminalTests
    {
        /// <summary>
        /// Collects each logged text with its colour; events append to it from other threads, and
        /// the test thread reads it under the same lock.
        /// </summary>
        private readonly List<Tuple<string, Color>> log = new List<Tuple<string, Color>>();

        private CurrentConnection Connect(TerminalBench bench)
        {
            // The connection is built through the bench, and its log handler is attached before
            // any device is plugged in.
            var connection = bench.Start(() => new CurrentConnection());
            connection.LogAdded += (s, message) => { lock (log) log.Add(message); };
            return connection;
        }

        /// <summary>
        /// Polls until a message with exactly this text is logged, then returns the latest such
        /// entry so its colour can be checked.
        /// </summary>
        private Tuple<string, Color> WaitForLog(string text)
        {
            Tuple<string, Color> found = null;
            TerminalBench.WaitUntil(() => { lock (log) return (found = log.LastOrDefault(m => m.Item1 == text)) != null; }, text);
            return found;
        }

        [Fact]
        public void MainWindowShowsAPluggedTerminal()
        {
            using (var bench = new TerminalBench())
            using (var form = bench.Start(() => { var f = new MainForm(); f.Show(); return f; }))
            {
                // The log box is found by its control name, searching nested controls.
                var logBox = (RichTextBox)form.Controls.Find("richTextBoxLog", true).Single();

                bench.Plug("USB 0001 356938035643809");

                TerminalBench.WaitUntil(() => logBox.Text.Contains("Подключилось устройство, IMEI - 356938035643809"), "log box");
                // The same message must also be written to WifiUpdater.log in the application
                // directory.
                Assert.Contains("Подключилось устройство, IMEI - 356938035643809",
                    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "WifiUpdater.log")));
                form.Close();
            }
        }

        [Fact]
        public void UsbTerminalConnectsKeepsParametersAndDisconnects()
        {
            using (var bench = new TerminalBench())
            {
                var connection = Connect(bench);

                // Of the two devices plugged together, the connection takes the first one listed.
                bench.Plug("USB 0001 356938035643809", "USB 0003 356938035643810");
                WaitForLog("Подключилось устройство, IMEI - 356938035643809");
                Assert.Equal(ConnectionType.Fort112, connection.ConnectionType);

                Assert.True(connection.SetParamValue(VarId.ServerAddress, "gps.example.ru"));
                Assert.True(connection.SetParamValue(VarId.ServerPort, 20144u));
                Assert.True(connection.ReadParamText(VarId.ServerAddress, out string address));
                Assert.True(connection.ReadParamUint(VarId.ServerPort, out uint port));
                Assert.Equal("gps.example.ru", address);
                Assert.Equal(20144u, port);

                // Plug with no arguments removes every device.
                bench.Plug();
                WaitForLog("Отключилось устройство, IMEI - 356938035643809");
                Assert.Equal(ConnectionType.Disconnected, connection.ConnectionType);
                // After disconnection a read fails and sets the out value to uint.MaxValue.
                Assert.False(connection.ReadParamUint(VarId.ServerPort, out port));
                Assert.Equal(uint.MaxValue, port);

                // Two devices went at once, and the next terminal is still handled once.
                lock (log) log.Clear();
                bench.Plug("USB 0001 356938035643809");
                WaitForLog("Подключилось устройство, IMEI - 356938035643809");
                bench.Plug();
                WaitForLog("Отключилось устройство, IMEI - 356938035643809");
                // Exactly one connect message means the device was handled only once.
                lock (log) Assert.Single(log, m => m.Item1 == "Подключилось устройство, IMEI - 356938035643809");
            }
        }

        [Fact]
        public void ZeroImeiIsWarnedAndOnlyTheStmDfuDeviceIsAccepted()
        {
            using (var bench = new TerminalBench())
            {
                var connection = Connect(bench);

                // An all-zero IMEI is reported in red, but the device still connects as Fort112.
                bench.Plug("USB 0002 000000000000000");
                Assert.Equal(Color.Red, WaitForLog("Wrong IMEI: 000000000000000!!!").Item2);
                Assert.Equal(ConnectionType.Fort112, connection.ConnectionType);
                bench.Plug();
                WaitForLog("Отключилось устройство, IMEI - 000000000000000");

                // The first DFU id is announced and then rejected in red, and the connection stays
                // Disconnected.
                bench.Plug("USB_DFU 0000000001AB");
                WaitForLog("Подключилось устройство в DFU-режиме (ARTERY)");
                Assert.Equal(Color.Red, WaitForLog("Поддерживается работа только с серией FORT-114WIFI").Item2);
                Assert.Equal(ConnectionType.Disconnected, connection.ConnectionType);
                bench.Plug();
                WaitForLog("Отключилось устройство в DFU-режиме");

                bench.Plug("USB_DFU 00000000010C");
                WaitForLog("Подключилось устройство в DFU-режиме (STM)");
                // The second DFU id is accepted, and the state change is polled because it arrives
                // asynchronously.
                TerminalBench.WaitUntil(() => connection.ConnectionType == ConnectionType.DFUConnection, "DFU connection");
            }
        }
    }
}
