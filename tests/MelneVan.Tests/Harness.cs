using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using BC_frmScanMain;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelneVan.Tests
{
    /// <summary>
    /// Runs FrmScanMain as Main does, on a UI thread of its own, against the store server stand-in
    /// started in this process. Bar codes go to the scanner stand-in through standard input.
    /// </summary>
    internal static class Harness
    {
        private static readonly BlockingCollection<string> scannerLines = new BlockingCollection<string>();
        private static int serverPort;

        static Harness()
        {
            Console.SetIn(new LineReader());
        }

        private class LineReader : TextReader
        {
            public override string ReadLine()
            {
                // Take blocks until a line arrives, so ReadLine never returns null and the
                // reader's input loop never ends.
                return scannerLines.Take();
            }
        }

        public static void Scan(string code)
        {
            scannerLines.Add(code);
        }

        public static int ServerPort
        {
            get
            {
                // scannerLines doubles as the lock object, so concurrent first reads start only
                // one server.
                lock (scannerLines)
                {
                    if (serverPort == 0)
                    {
                        int port = FreePort();
                        // Main stays in its accept loop for good, so it runs on a background
                        // thread that ends with the test process.
                        Thread server = new Thread(() => StoreServer.Program.Main(new[] { port.ToString() }));
                        server.IsBackground = true;
                        server.Start();
                        // Main prints and returns instead of throwing when the listener cannot
                        // start, so failure shows only as no connection within 10 seconds;
                        // serverPort then stays 0 and the next read tries again.
                        Assert.True(WaitFor(() => CanConnect(port), 10));
                        serverPort = port;
                    }
                    return serverPort;
                }
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port, and the listener is stopped at once so the
            // store server can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static bool CanConnect(int port)
        {
            try
            {
                // The connection is closed as soon as it opens; it only proves that the listener
                // accepts.
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>Writes MelneVan.xml next to MelneVan.exe, where LoadIniFile reads it.</summary>
        public static void WriteConfig(string gunNo, string user, string password, int port, bool debug = false)
        {
            // CodeBase is a URI, so it goes through Uri to become a file path to the folder of the
            // assembly holding FrmScanMain.
            string folder = Path.GetDirectoryName(new Uri(typeof(FrmScanMain).Assembly.CodeBase).LocalPath);
            // PLAY_SOUND is written as 1 in every case, and DEBUG_MODE is 1 only when debug is
            // set.
            new XElement("CONFIG",
                new XElement("GUN_NO", gunNo), new XElement("USER_NAME", user), new XElement("PASSWORD", password),
                new XElement("HOST", "127.0.0.1"), new XElement("PORT", port),
                new XElement("PLAY_SOUND", 1), new XElement("DEBUG_MODE", debug ? 1 : 0))
                .Save(Path.Combine(folder, "MelneVan.xml"));
        }

        private static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();
        private static Thread uiThread;

        /// <summary>
        /// Runs the body on the one UI thread of the tests, and rethrows what it throws. Mono's
        /// WindowsFormsSynchronizationContext posts to the thread that first made one, as the
        /// program's single UI thread would be.
        /// </summary>
        public static void RunUi(Action body)
        {
            lock (uiWork)
            {
                if (uiThread == null)
                {
                    // The thread is made once and reused by every RunUi call, so all forms of all
                    // tests live on the same thread.
                    uiThread = new Thread(() =>
                    {
                        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                        // GetConsumingEnumerable blocks between items, so the thread waits for the
                        // next body instead of ending.
                        foreach (Action work in uiWork.GetConsumingEnumerable())
                            work();
                    });
                    uiThread.SetApartmentState(ApartmentState.STA);
                    uiThread.IsBackground = true;
                    uiThread.Start();
                }
            }
            Exception failure = null;
            ManualResetEvent done = new ManualResetEvent(false);
            uiWork.Add(() =>
            {
                try
                {
                    body();
                }
                catch (Exception ex)
                {
                    // Kept and rethrown on the test thread so xUnit reports it; an exception
                    // escaping here would leave the work loop.
                    failure = ex;
                }
                // A failed test leaves no window behind for the next one.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    form.Close();
                done.Set();
            });
            // If a body hangs past two minutes the test fails, but the body keeps running on the
            // UI thread and later RunUi calls queue behind it.
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(120)), "the UI thread did not end");
            if (failure != null)
                throw new Exception("UI thread failed", failure);
        }

        /// <summary>Handles the window messages until the condition holds, or the time runs out.</summary>
        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                // DoEvents handles the messages of the calling thread, so on the UI thread posted
                // notifications and timer ticks are processed while waiting.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Starts FrmScanMain as Main does, with the configuration already written. Each message
        /// box is answered with Ok and its header is added to dialogs.
        /// </summary>
        public static FrmScanMain Start(List<string> dialogs, bool show = true)
        {
            FrmScanMain form = null;
            // A WinForms Timer ticks only while its creating thread handles messages, as it does
            // inside WaitFor.
            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer();
            answer.Interval = 200;
            answer.Tick += delegate
            {
                // form is still null while the constructor runs, so dialogs shown during
                // construction are answered too; once the form is disposed the timer stops itself.
                if (form != null && form.IsDisposed)
                {
                    answer.Stop();
                    return;
                }
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f is BC_frmShowMessage.frmShowMessage).ToList())
                {
                    dialogs.Add(Text(dialog, "labHeaderMsg"));
                    dialog.Close();
                }
            };
            answer.Start();
            // BcCommSock is static and would otherwise still hold an earlier test's value when the
            // constructor runs.
            FrmScanMain.BcCommSock = null;
            form = new FrmScanMain();
            form.DoScale();
            // The form can already be disposed when the constructor returns, and showing it then
            // would throw ObjectDisposedException.
            if (show && !form.IsDisposed)
                form.Show();
            return form;
        }

        public static string Text(Control root, string name)
        {
            // Searches all nested controls and takes the first match; an unknown name gives an
            // empty array and throws IndexOutOfRangeException.
            return root.Controls.Find(name, true)[0].Text;
        }

        public static int Page(FrmScanMain form)
        {
            return ((TabControl)form.Controls.Find("tabCtrlMain", true)[0]).SelectedIndex;
        }

        public static object Call(object target, string method, params object[] args)
        {
            // A wrong name makes GetMethod return null, so Invoke throws NullReferenceException;
            // exceptions thrown by the method come wrapped in TargetInvocationException.
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        public static object Static(Type type, string field)
        {
            // Reads a private static field by name; a wrong name gives a null FieldInfo and a
            // NullReferenceException.
            return type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }
    }
}
