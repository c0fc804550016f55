/*
 * Drives whole jobs of the price-checker program: each test writes a configuration, runs forms on
 * a UI thread through RunUi, and checks label texts, the page shown and the dialogs gathered while
 * FrmScanMain starts. The asserts read page 0 as the scan prompt, page 1 as the product and price,
 * and page 2 as the error header and message. The program is also started twice as separate mono
 * processes. Communication is run against a real loopback TcpListener, with its Notify events
 * queued in a BlockingCollection and read back through Next.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using BC_Communication;
using BC_DeviceSocket;
using BC_frmScanMain;
using BC_SelectDevForm;
using Xunit;
using static MelneVan.Tests.Harness;

namespace MelneVan.Tests
{
    /// <summary>One test a job, through the program's own code as Main joins it.</summary>
    public class JobTests
    {
        [Fact]
        public void StartUpChainReachesTheScanPage()
        {
            // The refused-login test changes only this third value, to "wrong".
            WriteConfig("1", "clerk", "1234", ServerPort);
            RunUi(() =>
            {
                List<string> dialogs = new List<string>();
                // The tests read dialogs as the texts of the messages the program shows, so an
                // empty list means the start-up chain raised none.
                FrmScanMain form = Start(dialogs);
                // The waiting window closes when the last answer, USER_ACCESS's, is handled.
                Assert.True(WaitFor(() => form.StoreAcc.PriceChecker && form.frmWait == null, 20));
                Assert.False(form.IsDisposed);
                Assert.Equal(10, form.FStoreNo);
                Assert.Equal("[LANDAVEL_MTL]", Text(form, "lblJMSDBName"));
                Assert.Contains("Advanced Search", Text(form, "labVersion"));
                Assert.Equal("Scan # 1", Text(form, "labScanNo"));
                Assert.Equal("Scan your product here", Text(form, "labScanMsg"));
                Assert.Equal(0, Page(form));
                Assert.Empty(dialogs);
                form.Close();
            });
        }

        [Fact]
        public void ScannedPackFillsThePricePage()
        {
            WriteConfig("1", "clerk", "1234", ServerPort);
            RunUi(() =>
            {
                FrmScanMain form = Start(new List<string>());
                Assert.True(WaitFor(() => form.StoreAcc.PriceChecker, 20));
                // A start while the read from Load is queued, then a read that ends canceled.
                Call(form, "StartRead");
                ((Symbol.Barcode.Reader)typeof(FrmScanMain).GetField("MyReader", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Actions.Flush();
                Scan("112345678902");
                Assert.True(WaitFor(() => Page(form) == 1, 10));
                Assert.Equal("RBT", Text(form, "labLine"));
                Assert.Equal("WS8-150", Text(form, "labProduct"));
                Assert.Equal("Wood screws #8 x 1 1/2", Text(form, "labDescProd"));
                // The expected price is formatted with the current culture's currency pattern, the
                // same culture the form runs under.
                Assert.Equal(8.49.ToString("c"), Text(form, "labPrice"));
                Assert.Equal("Box of 6", Text(form, "labpack"));
                Assert.Equal("UPC : 112345678902", Text(form, "labUpc"));
                Assert.Equal("", Text(form, "labKit"));
                form.Close();
            });
        }

        [Fact]
        public void UnknownProductShowsTheErrorPage()
        {
            WriteConfig("1", "clerk", "1234", ServerPort);
            RunUi(() =>
            {
                FrmScanMain form = Start(new List<string>());
                Assert.True(WaitFor(() => form.StoreAcc.PriceChecker, 20));
                // Known only in store 30.
                Scan("073796000015");
                // Page 2 carries the not-found message, not the price page.
                Assert.True(WaitFor(() => Page(form) == 2, 10));
                Assert.Equal("Search Result", Text(form, "labErrorHeader"));
                Assert.Equal("Please, contact clerk", Text(form, "labMainError"));
                form.Close();
            });
        }

        [Fact]
        public void RefusedLoginShowsItsCodeAndCloses()
        {
            WriteConfig("1", "clerk", "wrong", ServerPort);
            RunUi(() =>
            {
                List<string> dialogs = new List<string>();
                FrmScanMain form = Start(dialogs);
                // A refused login ends with the form disposed rather than left on an error page.
                Assert.True(WaitFor(() => form.IsDisposed, 20));
                // Code 2 is the code that BCXmlTrx.ReceiveLoginRespXml maps to the
                // invalid-password message in RuleTests, and it is the only dialog shown.
                Assert.Equal(new[] { "Connection denied, code: 2" }, dialogs);
            });
        }

        [Fact]
        public void SecondStartExitsWhileOneRuns()
        {
            // FreePort gives a port with no listener, so neither process reaches a server and only
            // process lifetimes are checked.
            WriteConfig("1", "clerk", "1234", FreePort());
            // CodeBase is a file URI; LocalPath turns it into the path that mono is given, quoted
            // in case it holds spaces.
            string exe = new Uri(typeof(FrmScanMain).Assembly.CodeBase).LocalPath;
            // With UseShellExecute off and all three streams redirected, the child processes stay
            // off the test's console.
            Func<Process> start = () => Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            using (Process first = start())
            {
                try
                {
                    // WaitForExit returning false after five seconds shows the first instance is
                    // still running.
                    Assert.False(first.WaitForExit(5000));
                    using (Process second = start())
                    {
                        // The second instance must end by itself within 20 seconds, with exit code
                        // 0, while the first is alive.
                        Assert.True(second.WaitForExit(20000));
                        Assert.Equal(0, second.ExitCode);
                    }
                    Assert.False(first.HasExited);
                }
                finally
                {
                    // Kill in finally stops the first instance even when an assertion fails, so no
                    // process outlives the test.
                    first.Kill();
                }
            }
        }

        [Fact]
        public void DeviceSelectionListsTheScannersAndGivesTheChosenOne()
        {
            // SCANNER_DEVICES gives the device list as comma-separated names, and lstDevices shows
            // them in the same order.
            Environment.SetEnvironmentVariable("SCANNER_DEVICES", "SCN1:,SCN2:");
            try
            {
                RunUi(() =>
                {
                    SelectDevForm none = new SelectDevForm();
                    none.Show();
                    ListBox list = (ListBox)none.Controls.Find("lstDevices", true)[0];
                    Assert.Equal(new[] { "SCN1:", "SCN2:" }, list.Items.Cast<string>());
                    ((Button)none.Controls.Find("btnOk", true)[0]).PerformClick();
                    // Pressing OK with nothing selected yields a null or empty device name.
                    Assert.True(string.IsNullOrEmpty(none.GetDeviceName()));

                    SelectDevForm chosen = new SelectDevForm();
                    chosen.Show();
                    ((ListBox)chosen.Controls.Find("lstDevices", true)[0]).SelectedIndex = 1;
                    ((Button)chosen.Controls.Find("btnOk", true)[0]).PerformClick();
                    // Index 1 picks the second name, "SCN2:".
                    Assert.Equal("SCN2:", chosen.GetDeviceName());
                });
                WriteConfig("1", "clerk", "1234", ServerPort);
                RunUi(() =>
                {
                    List<string> dialogs = new List<string>();
                    // This is a Windows Forms timer, so its ticks run on the UI thread and can
                    // click OK on each SelectDevForm that Start opens while the test waits.
                    Timer ok = new Timer { Interval = 200 };
                    ok.Tick += delegate
                    {
                        // ToList copies the open forms first, because a click can close a form and
                        // change Application.OpenForms during the loop.
                        foreach (SelectDevForm form in Application.OpenForms.OfType<SelectDevForm>().ToList())
                            ((Button)form.Controls.Find("btnOk", true)[0]).PerformClick();
                    };
                    ok.Start();
                    FrmScanMain none = Start(dialogs);
                    Assert.True(WaitFor(() => none.IsDisposed, 10));
                    // Confirming with no device chosen makes the program report "Scan Not Found"
                    // and close the main form.
                    Assert.Equal(new[] { "Scan Not Found" }, dialogs);
                    ok.Stop();
                });
            }
            finally
            {
                // Clearing the variable in finally keeps the device list from reaching other
                // tests.
                Environment.SetEnvironmentVariable("SCANNER_DEVICES", null);
            }
        }

        [Fact]
        public void CommunicationSendsAndReportsTheReplyOrTheConnectError()
        {
            // Port 0 makes the system pick a free port, which is read back from LocalEndpoint.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            int port = ((IPEndPoint)server.LocalEndpoint).Port;
            BlockingCollection<Tuple<NotifyEvents, object>> events = new BlockingCollection<Tuple<NotifyEvents, object>>();
            Communication comm = new Communication("127.0.0.1", port);
            comm.Notify += (nEvent, data) => events.Add(Tuple.Create(nEvent, data));

            // Open returns true once connected, and the listener then accepts that same
            // connection.
            Assert.True(comm.Open("127.0.0.1", port));
            using (TcpClient client = server.AcceptTcpClient())
            {
                comm.devSocket.Send("<Transaction>ping</Transaction>");
                byte[] buffer = new byte[64];
                int count = client.GetStream().Read(buffer, 0, buffer.Length);
                // The client reads exactly the bytes given to devSocket.Send, with nothing added
                // around them.
                Assert.Equal("<Transaction>ping</Transaction>", System.Text.Encoding.UTF8.GetString(buffer, 0, count));
                byte[] reply = System.Text.Encoding.UTF8.GetBytes("<Transaction>pong</Transaction>");
                client.GetStream().Write(reply, 0, reply.Length);
                // The peer's reply comes back through Notify as DataReceived, with the reply text
                // as its data.
                Assert.Equal("<Transaction>pong</Transaction>", Next(events, NotifyEvents.DataReceived));
            }
            server.Stop();

            // The second Communication opens a port with no listener, which must be reported as
            // ConnectError.
            Communication refused = new Communication("127.0.0.1", port);
            refused.Notify += (nEvent, data) => events.Add(Tuple.Create(nEvent, data));
            refused.Open("127.0.0.1", FreePort());
            Next(events, NotifyEvents.ConnectError);
        }

        /// <summary>
        /// Takes events in arrival order and drops those of other kinds until one of the wanted
        /// kind appears, then returns its data. Each TryTake waits up to ten seconds, so the method
        /// throws only after ten seconds pass with no event at all. A steady stream of other events
        /// can keep it waiting longer.
        /// </summary>
        internal static object Next(BlockingCollection<Tuple<NotifyEvents, object>> events, NotifyEvents wanted)
        {
            Tuple<NotifyEvents, object> item;
            while (events.TryTake(out item, TimeSpan.FromSeconds(10)))
            {
                if (item.Item1 == wanted)
                    return item.Item2;
            }
            throw new Exception(wanted + " was not reported");
        }
    }
}
