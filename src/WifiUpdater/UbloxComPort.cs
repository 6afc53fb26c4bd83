/*
 * Wraps a serial port set to 115200 baud, 8N1, no handshake and 15-second timeouts. GetCOMPortName
 * or the string constructor must run before any member that uses serialPort, because the
 * parameterless constructor leaves it null. GetCOMPortName finds the port by running devcon
 * against a USB ID pattern. RequestSwVersion clears input, sends the command logged as AT, and
 * waits for a startup marker. It then sends the command logged as AT+GMR and strips the echo and
 * OK from the reply. The single-argument WriteBytes opens the port on demand.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WifiUpdater
{
    public class UbloxComPort
    {
        public SerialPort serialPort;
        public bool IsNull { get { return serialPort == null; } }
        public string Name { get { return !IsNull ? serialPort.PortName : string.Empty; } }
        /// <summary>
        /// Each assignment adds one more handler to the port's event instead of replacing the old
        /// one. It throws if serialPort is null.
        /// </summary>
        public SerialDataReceivedEventHandler DataReceived { get { return null; } set { serialPort.DataReceived += value; } }
        /// <summary>
        /// IsOpen and BaudRate use serialPort directly, so they throw when IsNull is true.
        /// </summary>
        public bool IsOpen { get { return serialPort.IsOpen; } }
        public int BaudRate { get { return serialPort.BaudRate; } }

        public UbloxComPort() { }

        public UbloxComPort(string portName)
        {
            SetComPort(portName);
        }

        /// <summary>
        /// Жесткое задание COM-порта, к которому подключен usb-кабель для usb-шнура
        /// </summary>
        /// <returns>Сообщение с результатом задания COM порта</returns>
        public string GetCOMPortName()
        {
            string devconPath = Path.Combine(AppContext.BaseDirectory, "devcon_x64.exe");
            string batchPath = Path.Combine(AppContext.BaseDirectory, "devcon.bat");

            // Overwrites devcon.bat, which RemoveCOMPort in UbloxUpdater also writes. The quotes
            // keep paths with spaces working.
            File.WriteAllText(batchPath, "\"" + devconPath + "\" find =Ports \"*USB\\VID_0483&PID_5740*\"");

            using Process process = Process.Start(new ProcessStartInfo
            {
                FileName = batchPath,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });

            // Waits up to 5 seconds for devcon. Both streams are read only after the process has
            // exited.
            process.WaitForExit(5000);
            if (process.HasExited)
            {
                string err = process.StandardError.ReadToEnd();

                if (string.IsNullOrEmpty(err))
                {
                    string output = process.StandardOutput.ReadToEnd();
                    if (output.Contains("(COM"))
                    {
                        // For output containing "(COM7)", the text after "(COM" starts with "7)",
                        // the part before ')' is "7", and the result is "COM7". Only the first
                        // match is used.
                        string comPort = output.Split(new string[] { "(COM" }, StringSplitOptions.None)[1];
                        comPort = "COM" + comPort.Split(')')[0];

                        this.SetComPort(comPort);

                        return comPort;
                    }

                    return "Не найден подходящий порт";
                }

                return "devcon err: " + err;
            }

            // If devcon is still running after the wait, it is killed and no port is set.
            process.Kill();
            return "Процесс не завершился";
        }

        private void SetComPort(string portName)
        {
            serialPort = new SerialPort(portName)
            {
                BaudRate = 115200,
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One,
                DtrEnable = false,
                RtsEnable = false,
                Handshake = Handshake.None,
                ReadTimeout = 15000,
                WriteTimeout = 15000
            };
        }

        public bool Open()
        {
            // Opening only when closed avoids the exception SerialPort throws when Open is called
            // on a port that is already open.
            if (!serialPort.IsOpen)
            {
                serialPort.Open();            
            }

            return serialPort.IsOpen;
        }

        public void Close()
        {
            if (serialPort.IsOpen)
            {
                serialPort.Close();
            }
        }

        /// <summary>
        /// Reads one byte at a time. On a timeout, exception or -1, it stores 0xFF at that index
        /// and stops, and the remaining entries stay 0. For example, a count of 4 that times out on
        /// the third byte gives [b0, b1, 0xFF, 0].
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            int i = 0;
            int received = -1;
            byte[] arr = new byte[count];

            for(; i<count; i++)
            {
                try
                {
                    received = serialPort.ReadByte();
                }
                catch
                {
                    arr[i] = 0xFF;
                    break;
                }

                if (received == -1)
                {
                    arr[i] = 0xFF;
                    break; 
                }

                arr[i] = Convert.ToByte(received);
            }
         
            return arr;
        }

        public string ReadLine()
        {
            try
            {
                return serialPort.ReadLine();
            }
            catch(Exception ex)
            {
                // The error text is returned as if it were the line that was read, so callers see
                // it as data.
                return ex.Message + $" baudrate={serialPort.BaudRate}";
            }            
        }

        public async Task<string> RequestSwVersion()
        {
            Open();

            // Discards input already in the buffer, so later reads hold only replies to these
            // commands.
            string trash = serialPort.ReadExisting();
            MainForm.AddToFileLog("[" + DateTime.Now.ToLongTimeString() + "] trash: " + trash + "\r\n");

            byte[] array = new byte[3] { 0x61, 0x74, 0x0d };
            WriteBytes(array);
            await Task.Delay(500);

            string answer = serialPort.ReadExisting();
            MainForm.AddToFileLog("[" + DateTime.Now.ToLongTimeString() + "] AT answer: " + answer + "\r\n");
            
            // Polls every 500 ms, up to 10 times (about 5 seconds). Only the newest chunk is
            // checked for "+STARTUP". The method goes on to the next command even if the marker
            // never arrives.
            for (int i=0; i<10; i++)
            {
                await Task.Delay(500);
                answer = serialPort.ReadExisting();
                if(!string.IsNullOrEmpty(answer))
                {
                    MainForm.AddToFileLog("[" + DateTime.Now.ToLongTimeString() + "] " + answer + "\r\n");
                }

                if (answer.Contains("+STARTUP"))
                {                    
                    break;
                }

            }

            array = new byte[7] { 0x61, 0x74, 0x2b, 0x67, 0x6D, 0x72, 0x0d };
            WriteBytes(array);
            await Task.Delay(500);

            // Upper-casing first means the echo and "OK" are removed whatever their case in the
            // reply.
            answer = serialPort.ReadExisting().ToUpper();
            MainForm.AddToFileLog("[" + DateTime.Now.ToLongTimeString() + "] AT+GMR answer: " + answer + "\r\n");

            // A reply of AT+GMR, CRLF, "ABC" in quotes, CRLF, then OK becomes ABC. An "OK" inside
            // the version text is removed as well.
            return answer.Replace("AT+GMR", "").Replace("\r", "").Replace("\n", "").Replace("\"", "").Replace("OK", "");
        }

        public void WriteBytes(byte[] array)
        {
            Open();
            serialPort.Write(array, 0, array.Length);
        }

        /// <summary>
        /// Unlike the other overload, this one does not open the port, and it writes only the first
        /// cnt bytes.
        /// </summary>
        public void WriteBytes(byte[] array, int cnt)
        {
            serialPort.Write(array, 0, cnt);
        }

        public void SetBaudRate(int baudRate)
        {
            serialPort.BaudRate = baudRate;
        }

    }
}
