using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share the working directory, the stand-ins' files and the module's port.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WifiUpdater.Tests
{
    /// <summary>
    /// A USB bus of its own for the terminal stand-in: the watchers started inside Start read
    /// usb_devices.txt in a fresh folder.
    /// </summary>
    public sealed class TerminalBench : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public TerminalBench()
        {
            Directory.CreateDirectory(folder);
        }

        public T Start<T>(Func<T> start)
        {
            string before = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                return start();
            }
            finally
            {
                Environment.CurrentDirectory = before;
            }
        }

        /// <summary>
        /// Leaves exactly these devices attached.
        /// </summary>
        public void Plug(params string[] devices)
        {
            File.WriteAllLines(Path.Combine(folder, "usb_devices.txt"), devices);
        }

        public static void WaitUntil(Func<bool> condition, string what)
        {
            var end = DateTime.Now.AddSeconds(15);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException(what);
                }
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Plug();
        }
    }
}
