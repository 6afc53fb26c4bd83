/*
 * Runs UbloxUpdater against a Python script that emulates the module on COM7 and reports a
 * software version. The test walks through one session in order: find the port, read the version,
 * upgrade, disconnect, then remove the port, after which the script must exit and no port is
 * found.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace WifiUpdater.Tests
{
    public class UbloxUpdaterTests
    {
        [Fact]
        public async Task SessionFlashesTheModuleAndRemovesItsPort()
        {
            var module = Process.Start(new ProcessStartInfo("python3", "ublox_module.py COM7 2.0.0-021")
            {
                UseShellExecute = false,
                WorkingDirectory = AppContext.BaseDirectory
            });
            try
            {
                // The module is treated as ready once a file named COM7 exists.
                TerminalBench.WaitUntil(() => File.Exists("COM7"), "module port");
                var ubloxUpdater = new UbloxUpdater();

                Assert.Equal("COM7", ubloxUpdater.GetPortName());
                Assert.Equal("2.0.0-021", await ubloxUpdater.GetSWVersion());

                Assert.Equal(Tuple.Create(false, "Файл прошивки не найден"), await ubloxUpdater.Upgrade("missing.bin"));
                File.WriteAllText("NINA-W15X-3.0.0.bin", "3.0.0-032\r\nimage\n");
                // The reported version matches the first line of the firmware file written just
                // above.
                Assert.Equal(Tuple.Create(true, "3.0.0-032"), await ubloxUpdater.Upgrade("NINA-W15X-3.0.0.bin"));

                // Here the port's name is not among SerialPort.GetPortNames.
                Assert.False(ubloxUpdater.DisconnectUblox("COM7", out string result));
                Assert.Equal("Не найден COM-порт COM7", result);

                // Removing the port ends the emulator script, which must exit within five seconds.
                Assert.Equal("1 device(s) were removed.", ubloxUpdater.RemoveCOMPort());
                Assert.True(module.WaitForExit(5000));
                Assert.Equal("Не найден подходящий порт", new UbloxUpdater().GetPortName());
            }
            finally
            {
                if (!module.HasExited)
                {
                    // Stops the script if an assert failed before it exited, so no process is left
                    // running.
                    module.Kill();
                }
            }
        }
    }
}
