using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WifiUpdater
{
    /// <summary>
    /// Main window: the log of the terminal and of the module update session.
    /// </summary>
    public partial class MainForm : Form
    {
        private static readonly object fileLogLock = new object();

        private CurrentConnection currentConnection;

        public MainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Appends the text as given to the log file beside the program.
        /// </summary>
        public static void AddToFileLog(string text)
        {
            lock (fileLogLock)
            {
                File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "WifiUpdater.log"), text);
            }
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            this.currentConnection = new CurrentConnection();
            this.currentConnection.LogAdded += (s, message) => this.AddToLog(message.Item1, message.Item2);
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.currentConnection?.Close();
        }

        /// <summary>
        /// May be called from any thread; the line goes to the log box in its colour and to the log
        /// file.
        /// </summary>
        private void AddToLog(string message, Color? color = null)
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action(() => this.AddToLog(message, color)));
                return;
            }

            string line = "[" + DateTime.Now.ToLongTimeString() + "] " + message + "\r\n";
            this.richTextBoxLog.SelectionStart = this.richTextBoxLog.TextLength;
            this.richTextBoxLog.SelectionLength = 0;
            this.richTextBoxLog.SelectionColor = color ?? this.richTextBoxLog.ForeColor;
            this.richTextBoxLog.AppendText(line);
            this.richTextBoxLog.ScrollToCaret();
            AddToFileLog(line);
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            if (this.openFileDialogFirmware.ShowDialog(this) == DialogResult.OK)
            {
                this.textBoxFirmware.Text = this.openFileDialogFirmware.FileName;
            }
        }

        private async void buttonUpdate_Click(object sender, EventArgs e)
        {
            this.buttonUpdate.Enabled = false;
            string firmware = this.textBoxFirmware.Text;

            // The session waits on the port and on the programs it starts, so it runs off the UI
            // thread.
            await Task.Run(() => this.UpdateModule(firmware));
            this.buttonUpdate.Enabled = true;
        }

        /// <summary>
        /// One UbloxUpdater session: port, version, flashing, disconnecting, removing the port.
        /// </summary>
        private async Task UpdateModule(string firmware)
        {
            try
            {
                var ubloxUpdater = new UbloxUpdater();

                string port = ubloxUpdater.GetPortName();
                if (!Regex.IsMatch(port, @"^COM\d+$"))
                {
                    this.AddToLog(port, Color.Red);
                    return;
                }
                this.AddToLog("Найден COM-порт модуля Wi-Fi: " + port);

                this.AddToLog("Версия прошивки модуля: " + await ubloxUpdater.GetSWVersion());

                this.AddToLog("Обновление прошивки из " + firmware);
                var upgrade = await ubloxUpdater.Upgrade(firmware);
                if (upgrade.Item1)
                {
                    this.AddToLog("Прошивка обновлена, версия модуля: " + upgrade.Item2, Color.Green);
                }
                else
                {
                    this.AddToLog("Не удалось обновить прошивку: " + upgrade.Item2, Color.Red);
                }

                bool disconnected = ubloxUpdater.DisconnectUblox(port, out string result);
                this.AddToLog("Отключение от модуля: " + result, disconnected ? (Color?)null : Color.Red);

                this.AddToLog("Удаление COM-порта: " + ubloxUpdater.RemoveCOMPort());
            }
            catch (Exception ex)
            {
                this.AddToLog(ex.Message, Color.Red);
            }
        }
    }
}
