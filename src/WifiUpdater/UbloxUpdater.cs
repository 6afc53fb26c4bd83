/*
 * Runs the firmware upgrade by writing a batch file for FlashTool and running it hidden, then
 * checks the tool's output for its success text. GetPortName creates the port wrapper, so it must
 * be called before GetSWVersion or Upgrade, which use that field. Upgrade waits up to 250 seconds.
 * On success it reads the new version back over the same port. DisconnectUblox closes the port.
 * RemoveCOMPort uninstalls the matching device entries through devcon and returns a trimmed devcon
 * message.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Ports;
using System.Diagnostics;
using System.Threading.Tasks;

namespace WifiUpdater
{
    public class UbloxUpdater
    {
        private UbloxComPort ubloxComPort;

        public UbloxUpdater()
        { }

        public string GetPortName()
        {
            // Makes a new wrapper on each call. The wrapper holds a port only if devcon found one,
            // and the returned string is the port name or a message.
            ubloxComPort = new UbloxComPort();
            return ubloxComPort.GetCOMPortName();
        }
        
        public async Task<string> GetSWVersion()
        {
            return await ubloxComPort.RequestSwVersion();

        }

        public async Task<Tuple<bool, string>> Upgrade(string firmware)
        {
            string res = string.Empty;

            // IsNull is true when GetPortName found no port. If GetPortName was never called, the
            // field itself is null and this line throws.
            if (ubloxComPort.IsNull)
            {
                return Tuple.Create(false, "COM-порт не найден");
            }

            if (!File.Exists(firmware))
            {
                return Tuple.Create(false, "Файл прошивки не найден");
            }

            string flashToolPath = Path.Combine(AppContext.BaseDirectory, "ublox/FlashTool.exe");
            string batchPath = Path.Combine(AppContext.BaseDirectory, "ublox/upgrade_wifi.bat");
            // The firmware path is made absolute, so the tool does not depend on its own working
            // directory. The port name comes from the devcon lookup.
            File.WriteAllText(batchPath, 
                "\"" + flashToolPath + "\" " + 
                "--port=" + ubloxComPort.Name + " " +
                "--baud=115200 " +
                "--deviceName=NINA-W151 " +
                "--secureBootEnabled=TRUE " +
                "--updateAllImages=TRUE " +
                "\""+ Path.GetFullPath(firmware) + "\""
                );

            StringBuilder output = new StringBuilder(); // переменная для записи результата
            // Запускаем процесс батника upgrade_wifi.bat
            using var process = new Process();

            process.StartInfo.UseShellExecute = false; // чтобы считать вывод
            process.StartInfo.RedirectStandardOutput = true; // чтобы считать вывод
            process.StartInfo.RedirectStandardError = true; // чтобы считать вывод
            process.StartInfo.FileName = batchPath;
            process.StartInfo.CreateNoWindow = true; // запускаем процесс без консольного окна
            // Both streams go into one buffer, so the success text may come from either of them.
            // Their handlers run on different threads, so each append holds the buffer's lock.
            process.OutputDataReceived += (s, e) => { lock (output) output.Append(e.Data).Append("\n"); }; // события для обоих потоков
            process.ErrorDataReceived += (s, e) => { lock (output) output.Append(e.Data).Append("\n"); }; // события для обоих потоков

            // BeginOutputReadLine and BeginErrorReadLine are valid only after Start, so these
            // three calls must stay in this order.
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // 250000 ms is 250 seconds.
            process.WaitForExit(250000);
            if (process.HasExited)
            {
                process.WaitForExit(); // ждём, пока обработчики дочитают вывод
                if (output.ToString().Contains("Device firmware successfully updated."))
                {
                    // Success returns only the version text and not the tool output.
                    res = await ubloxComPort.RequestSwVersion() ?? string.Empty;
                    return Tuple.Create(true, res);
                }
                else
                {
                    res = output.ToString();
                } 
            }
            else // если за 250 сек не получили ответ
            {
                process.Kill(); // убиваем процесс                
                res = "Процесс обновления не завершился";
            }

            // Only failure paths reach this line. The combined output is also copied to the
            // console.
            Console.WriteLine(output);
            return Tuple.Create(false, res);
        }

        public bool DisconnectUblox(string comPort, out string result)
        {
            // Checks that the port name is among the system's current port names before touching
            // the wrapper.
            if (!SerialPort.GetPortNames().Contains(comPort)) // если не нашли нужный порт
            {
                result = $"Не найден COM-порт {comPort}";
                return false;
            }

            // A port that was never set up or is already closed counts as success with an empty
            // message.
            if(ubloxComPort == null || !ubloxComPort.IsOpen)
            {
                result = string.Empty;
                return true;
            }

            ubloxComPort.Close();
            if (!ubloxComPort.IsOpen)
            {
                result = $"Соединение с {comPort} успешно закрыто";
            }
            else
            {
                result = $"Не удалось закрыть {comPort}";
            }

            // Returns true only when the port reports closed after Close.
            return !ubloxComPort.IsOpen;
        }

        public string RemoveCOMPort()
        {
            string devconPath = Path.Combine(AppContext.BaseDirectory, "devcon_x64.exe");
            string devconDir = Path.GetDirectoryName(devconPath);
            string batchPath = Path.Combine(AppContext.BaseDirectory, "devcon.bat");

            string commands = "\"" + devconPath + "\" remove =Ports \"*USB\\VID_0483&PID_5740*\"";
            // Overwrites the same devcon.bat that GetCOMPortName writes.
            File.WriteAllText(batchPath, commands);

            using Process process = Process.Start(new ProcessStartInfo
            {
                FileName = batchPath,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            process.WaitForExit(5000);

            if (process.HasExited)
            {
                string err = process.StandardError.ReadToEnd();

                if (string.IsNullOrEmpty(err))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    
                    // This devcon phrase means nothing was uninstalled. The returned message says
                    // that administrator rights are needed.
                    if(output.Contains("No devices were removed"))
                    {
                        return "Порт не был удалён из системы. Для автоматического удаления требуется запуск от имени администратора";
                    }

                    // Removes the echoed command, and the prompt that begins with the application
                    // directory, from the captured output.
                    output = output.Replace(commands, "");

                    output = output.Replace(devconDir + ">", "");
                    output = output.Replace("\r\n", "\n");

                    if (output.Contains("were removed") && output.Contains(": Removed"))
                    {                        
                        // 9 is the length of ": Removed", so the kept text starts right after the
                        // last marker. For example, "A: Removed\nB were removed" becomes "B were
                        // removed".
                        int startIndex = output.LastIndexOf(": Removed") + 9;
                        output = output.Substring(startIndex);
                        output = output.Replace("\r", "").Replace("\n", "");
                    }

                    return output;
                }

                return err;
            }

            // If devcon has not exited within 5 seconds, it is killed.
            process.Kill();
            return "Процесс не завершился";
        }


    }
}
