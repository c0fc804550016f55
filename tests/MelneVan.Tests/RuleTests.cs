/*
 * Checks the rules the jobs rest on: how BCXmlTrx builds requests and reads answers, with its
 * fallback codes and messages; how StoreAccess and UserModuleAccess map an access bitmap to flags;
 * how BcUtilities truncates words and parses numbers; and how the message and waiting windows lay
 * out their text. The FrmScanMain tests start the form with no server listening through
 * StartOffline. They then call private handlers and read private static fields by reflection with
 * Call and Static. Answer gives the Receive methods a Transaction document with a fixed header and
 * the given Result content, so each test supplies only the elements it cares about.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml;
using BC_Communication;
using BC_DeviceSocket;
using BC_frmScanMain;
using BC_frmShowMessage;
using BC_StoreAccess;
using BC_UserModuleAccess;
using BC_Utilities;
using BC_XmlTrx;
using Xunit;
using static MelneVan.Tests.Harness;

namespace MelneVan.Tests
{
    /// <summary>The rules, branches and error paths that the jobs rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// The fragment is pasted in as raw XML, so it must be well-formed elements; an unbalanced
        /// tag makes LoadXml throw before the code under test runs.
        /// </summary>
        private static XmlDocument Answer(string result)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Transaction><Header><Type>T</Type></Header><Result>" + result + "</Result></Transaction>");
            return doc;
        }

        [Fact]
        public void RequestBuilderEscapesUserText()
        {
            XmlDocument doc = new XmlDocument();
            // GetLoginXml yields the request as lines. Joining and parsing them proves that the
            // ampersand, quotes and angle brackets in the user name and password were escaped,
            // since otherwise LoadXml would fail or the InnerText would differ.
            doc.LoadXml(string.Join("\r\n", BCXmlTrx.GetLoginXml("Tom & \"Jerry\" <2>", "p'w&d").ToArray()));
            Assert.Equal("LOGIN", doc.SelectSingleNode("/Transaction/Header/Type").InnerText);
            Assert.Equal("Tom & \"Jerry\" <2>", doc.SelectSingleNode("/Transaction/Header/UserName").InnerText);
            Assert.Equal("p'w&d", doc.SelectSingleNode("/Transaction/Info/Password").InnerText);
        }

        /// <summary>
        /// Code 0 gives an empty message. Codes 1 to 3 give their message in English when LNG is 1
        /// and in French when LNG is 2, and the LNG value comes back in the last out parameter.
        /// </summary>
        [Theory]
        [InlineData(0, 1, "")]
        [InlineData(1, 1, "User Code is Invalid")]
        [InlineData(1, 2, "Code usager invalide")]
        [InlineData(2, 1, "Invalid password")]
        [InlineData(2, 2, "Mot de passe invalide")]
        [InlineData(3, 1, "User don't have store access")]
        [InlineData(3, 2, "L'usager n'a pas les accès magasin")]
        public void LoginAnswerGivesTheCodeAndTheMessageInItsLanguage(int code, int lng, string message)
        {
            string errMsg;
            int gotLng;
            Assert.Equal(code, BCXmlTrx.ReceiveLoginRespXml(Answer("<LoginResult>" + code + "</LoginResult><LNG>" + lng + "</LNG>"), out errMsg, out gotLng));
            Assert.Equal(message, errMsg);
            Assert.Equal(lng, gotLng);
        }

        [Fact]
        public void UnreadableLoginAnswerGivesCode5WithTheExceptionText()
        {
            string errMsg;
            int lng;
            // A non-numeric LoginResult gives code 5 with a non-empty message, and with no LNG
            // element the language comes back as 1.
            Assert.Equal(5, BCXmlTrx.ReceiveLoginRespXml(Answer("<LoginResult>x</LoginResult>"), out errMsg, out lng));
            Assert.NotEqual("", errMsg);
            Assert.Equal(1, lng);
        }

        [Fact]
        public void UserAccessFallsBackOnABadAccessAndZeroesAllWithoutVerifiedModule()
        {
            int objSec, verified;
            string errMsg;
            // An unreadable ACCESS still returns 0 and passes both values through, 12080 each,
            // with no message.
            Assert.Equal(0, BCXmlTrx.ReceiveUserAccessRespXml(Answer("<ACCESS>x</ACCESS><ACCESS_MOD>12080</ACCESS_MOD><OBJ_SEC_VERIFIED>12080</OBJ_SEC_VERIFIED>"), out objSec, out verified, out errMsg));
            Assert.Equal(12080, objSec);
            Assert.Equal(12080, verified);
            Assert.Equal("", errMsg);

            // ACCESS 5 with no OBJ_SEC_VERIFIED element also returns 0, but both outputs are
            // zeroed and a message is set.
            Assert.Equal(0, BCXmlTrx.ReceiveUserAccessRespXml(Answer("<ACCESS>5</ACCESS><ACCESS_MOD>12080</ACCESS_MOD>"), out objSec, out verified, out errMsg));
            Assert.Equal(0, objSec);
            Assert.Equal(0, verified);
            Assert.NotEqual("", errMsg);
        }

        [Fact]
        public void ScanInfoWithoutAStoreGivesTheInvalidStoreMessage()
        {
            string desc1, desc2, dbName, extName, errMsg;
            // STORE_NO 0 still returns 0 but sets the invalid-store message; the Options are read
            // all the same, so dbName is "DB".
            Assert.Equal(0, BCXmlTrx.ReceiveGetScanInfoRespXml(Answer("<STORE_NO>0</STORE_NO><DESC_1>a</DESC_1><DESC_2>b</DESC_2><Options><LANDAVEL_Database>DB</LANDAVEL_Database><External_Database></External_Database></Options>"), out desc1, out desc2, out dbName, out extName, out errMsg));
            Assert.Equal("Invalid Store No. or Scanner ID is Not Defined", errMsg);
            Assert.Equal("DB", dbName);
        }

        [Fact]
        public void UnreadableStoreAccessGivesMinusOne()
        {
            string errMsg;
            // A non-numeric ACCESS gives -1 and a message starting with a fixed prefix.
            Assert.Equal(-1, BCXmlTrx.ReceiveStoreAccessXml(Answer("<ACCESS>none</ACCESS>"), out errMsg));
            Assert.StartsWith("Problem while reading store access: ", errMsg);
        }

        [Theory]
        [InlineData("1", true)]
        [InlineData("2", false)]
        public void OnlyKit1MarksAKit(string kit, bool isKit)
        {
            BcProduct product = new BcProduct();
            string errMsg;
            // The rest of the answer is the same in both cases, so the KIT text alone decides
            // IsKit.
            Assert.Equal(7, BCXmlTrx.ReceiveGetProductPriceXml(Answer("<LINE_CODE>L</LINE_CODE><ITEM_CODE>I</ITEM_CODE><DESCR1>d</DESCR1><DESCR2>e</DESCR2><PRICE>0</PRICE><UPC>1</UPC><UPC_PKG_SCAN>1</UPC_PKG_SCAN><UPC_PKG_UNIT>EA</UPC_PKG_UNIT><PKG_DESCR1></PKG_DESCR1><PKG_DESCR2></PKG_DESCR2><UPC_PKG_QTY>1</UPC_PKG_QTY><KIT>" + kit + "</KIT><CLI_NO>7</CLI_NO><STORE_NO>10</STORE_NO><QTY_STOCK>3</QTY_STOCK>"), ref product, out errMsg));
            Assert.Equal(isKit, product.IsKit);
        }

        [Fact]
        public void DateTextIsReadWithOrWithoutTimeAndFallsBackToNow()
        {
            // Day comes before month, and the time part is optional.
            Assert.Equal(new DateTime(2026, 12, 25), BCXmlTrx.FormatStrToDateTime("25/12/2026"));
            Assert.Equal(new DateTime(2026, 12, 25, 13, 45, 10), BCXmlTrx.FormatStrToDateTime("25/12/2026 13:45:10"));
            // Month 25 cannot be read, so the result falls back to the current time, checked to
            // within a minute.
            Assert.True((DateTime.Now - BCXmlTrx.FormatStrToDateTime("12/25/2026 1:45")).Duration() < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void StoreBitmapMapsToItsFlags()
        {
            StoreAccess access = new StoreAccess();
            // 0x104 is 0x100 plus 0x004. Bit 0x004 sets Inventory, the third flag, and bit 0x100
            // sets PriceChecker, the eighth; every other flag stays false.
            access.SetAccess(0x104);
            Assert.Equal(new[] { false, false, true, false, false, false, false, true },
                new[] { access.ReceptionOrder, access.ReceptionTransfer, access.Inventory, access.PickupOrder, access.PickupTransfer, access.PickupReturn, access.InvoicePOS, access.PriceChecker });
        }

        [Fact]
        public void UserBitmapMapsToItsFlagsAndPickingSettersChangeOnlyTheirBit()
        {
            UserModuleAccess access = new UserModuleAccess();
            // 0x11 is 0x10 plus 0x01: bit 0x01 sets FreeInventory and bit 0x10 sets Picking.
            access.SetAccess(0x11);
            Assert.Equal(new[] { true, false, false, false, true },
                new[] { access.FreeInventory, access.CyclicInventory, access.Reception, access.General, access.Picking });

            // Setting PickingInvoice and PickingReturn, then clearing PickingInvoice, leaves only
            // PickingReturn set, so each setter changes just its own bit.
            access.PickingInvoice = true;
            access.PickingReturn = true;
            access.PickingInvoice = false;
            Assert.Equal(new[] { false, false, false, false, true },
                new[] { access.PickingInvoice, access.PickingBOConfirmation, access.PickingInventoryAdjustment, access.PickingTransferExpedition, access.PickingReturn });
        }

        [Fact]
        public void WordTruncationBreaksOnListedCharacters()
        {
            int left;
            // The cut falls after the last break character within the limit, and the kept part
            // includes that character: "hello " is 6 of 15 characters, leaving 9.
            Assert.Equal("hello ", BcUtilities.StrWordTrunc("hello world foo", 8, out left));
            Assert.Equal(9, left);
            // A comma also breaks: "one," keeps 4 of 7 characters, leaving 3.
            Assert.Equal("one,", BcUtilities.StrWordTrunc("one,two", 5, out left));
            Assert.Equal(3, left);
            // With no break character within five characters, nothing is taken and all 10 remain.
            Assert.Equal("", BcUtilities.StrWordTrunc("abcdefghij", 5, out left));
            Assert.Equal(10, left);
            // Text within the limit comes back whole, with 0 left.
            Assert.Equal("short", BcUtilities.StrWordTrunc("short", 35, out left));
            Assert.Equal(0, left);
        }

        [Fact]
        public void NumberTextFallsBackOnBadText()
        {
            BcUtilities utils = new BcUtilities();
            // Text that does not parse as a whole integer gives the default, 7.
            Assert.Equal(42, utils.StrToInt32Def("42", 7));
            Assert.Equal(7, utils.StrToInt32Def("4x2", 7));
        }

        [Fact]
        public void MessageBoxWrapsOnWordsAndShowsOnlyTheFlaggedButtons()
        {
            RunUi(() =>
            {
                // This message is longer than one label line, so it must wrap across the seven
                // labMsgDetail labels.
                const string message = "Please check the price of this product at the front counter before you leave the store";
                frmShowMessage box = new frmShowMessage("Header", message, BC_frmShowMessage.MessageTypeEnum.MsgQuestion, mrResult.mrYes | mrResult.mrNo);
                box.Show();
                string[] lines = Enumerable.Range(1, 7).Select(i => Text(box, "labMsgDetail" + i)).ToArray();
                // Each line ends after a space, which stays at its end, and labels past the text
                // stay empty.
                Assert.Equal(new[] { "Please check the price of this ", "product at the front counter ", "before you leave the store", "", "", "", "" }, lines);
                // The test expects a height of 180 for this three-line message.
                Assert.Equal(180, box.Height);
                // Only Yes and No were flagged, so only those buttons show and the OK button is
                // hidden.
                Assert.True(box.Controls.Find("btnYes", true)[0].Visible);
                Assert.True(box.Controls.Find("btnNo", true)[0].Visible);
                Assert.False(box.Controls.Find("btnMsgOk", true)[0].Visible);
                ((Button)box.Controls.Find("btnNo", true)[0]).PerformClick();
                // The clicked button's value is kept in FSelectResult.
                Assert.Equal(mrResult.mrNo, box.FSelectResult);
            });
        }

        [Theory]
        [InlineData(1, "Waiting for Server", "Response", "In Process")]
        [InlineData(0, "En attente d'une r\x00E9ponse", "du serveur", "En cours")]
        public void WaitingWindowTextsFollowTheLanguage(int lng, string line1, string line2, string title)
        {
            RunUi(() =>
            {
                // Language 1 gives English texts and 0 gives French, for both labels and the
                // window title.
                BC_frmWaitingProcess.frmWaitingProcess wait = new BC_frmWaitingProcess.frmWaitingProcess(lng);
                Assert.Equal(new[] { line1, line2, title }, new[] { Text(wait, "labBatchType"), Text(wait, "labStoresNo"), wait.Text });
            });
        }

        /// <summary>FrmScanMain with no server listening: the constructor ends on the connection error page.</summary>
        private static FrmScanMain StartOffline(bool debug)
        {
            // The debug flag goes into the configuration, where KeysCloseTheForm shows that it
            // lets the Down key close the form.
            WriteConfig("1", "clerk", "1234", FreePort(), debug);
            return Start(new List<string>(), false);
        }

        [Fact]
        public void LanguageKeySwitchesEveryLabelAndBack()
        {
            RunUi(() =>
            {
                FrmScanMain form = StartOffline(false);
                KeyEventArgs up = new KeyEventArgs(Keys.Up);
                // The Up key switches every text to French, and labLanguage then offers the other
                // language, English.
                Call(form, "tabCtrlMain_KeyDown", form, up);
                Assert.Equal(new[] { "Veuillez scanner un produit", "Recherche de produit", "English", "Lecteur # 1", "Résultat de la recherche", "Veuillez vous adresser au commis", "English", "Vérificateur de prix - LANDAVEL" },
                    new[] { Text(form, "labScanMsg"), Text(form, "labProdSearch"), Text(form, "labLanguage"), Text(form, "labScanNo"), Text(form, "labErrorHeader"), Text(form, "labMainError"), Text(form, "labLanguageError"), form.Text });
                // Clicking labLanguageError switches back to English, so the language can be
                // changed from the error page as well as the scan page.
                Call(form.Controls.Find("labLanguageError", true)[0], "OnClick", EventArgs.Empty);
                Assert.Equal(new[] { "Scan your product here", "Product search", "French", "Scan # 1", "Search Result", "French" },
                    new[] { Text(form, "labScanMsg"), Text(form, "labProdSearch"), Text(form, "labLanguage"), Text(form, "labScanNo"), Text(form, "labErrorHeader"), Text(form, "labLanguageError") });
                // A click on labLanguage switches to French again.
                Call(form.Controls.Find("labLanguage", true)[0], "OnClick", EventArgs.Empty);
                Assert.Equal("Veuillez scanner un produit", Text(form, "labScanMsg"));
                form.Close();
            });
        }

        [Fact]
        public void TimerTickReturnsToThePromptAndAConnectionErrorWaits30Seconds()
        {
            RunUi(() =>
            {
                FrmScanMain form = StartOffline(false);
                // FActionTimer is a private static field, read by reflection.
                Timer timer = (Timer)Static(typeof(FrmScanMain), "FActionTimer");
                // Started offline, the form shows the error page.
                Assert.Equal(2, Page(form));
                // A tick returns the form to the scan prompt and sets the interval to 15 seconds.
                Call(form, "TimerEventProcessor", timer, EventArgs.Empty);
                Assert.Equal(0, Page(form));
                Assert.Equal(15000, timer.Interval);

                // With no connection, SendXmlTrx returns false, shows the Connection Error page
                // and lengthens the interval to 30 seconds.
                Assert.False(form.SendXmlTrx(BCXmlTrx.GetProductPrice("1", "clerk", "036000291452", 10)));
                Assert.Equal(2, Page(form));
                Assert.Equal("Connection Error", Text(form, "labErrorHeader"));
                Assert.Equal(30000, timer.Interval);
                form.Close();
            });
        }

        [Fact]
        public void OrientationChangeRescalesTheForm()
        {
            RunUi(() =>
            {
                FrmScanMain form = StartOffline(false);
                bool landscape = Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height;
                // bPortrait is set to the opposite of what the screen's shape gives, so only a
                // recomputation can bring it back.
                typeof(FrmScanMain).GetField("bPortrait", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, landscape);
                // The height change is expected to recompute bPortrait as true exactly when the
                // screen is not wider than it is tall.
                form.Height -= 10;
                Assert.Equal(!landscape, (bool)Static(typeof(FrmScanMain), "bPortrait"));
                form.Close();
            });
        }

        [Theory]
        [InlineData(false, Keys.Down, false)]
        [InlineData(true, Keys.Down, true)]
        [InlineData(false, Keys.X, true)]
        public void KeysCloseTheForm(bool debug, Keys key, bool closes)
        {
            RunUi(() =>
            {
                FrmScanMain form = StartOffline(debug);
                Call(form, "tabCtrlMain_KeyDown", form, new KeyEventArgs(key));
                Assert.Equal(closes, form.IsDisposed);
                // Close is still called for the cases where the form stayed open.
                form.Close();
            });
        }

        [Fact]
        public void FifthErrorReopensOnTheConstructorsHostAndPort()
        {
            // The listener's port is the one given to the constructor, while closedPort has no
            // listener.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            int port = ((IPEndPoint)server.LocalEndpoint).Port;
            int closedPort = FreePort();
            BlockingCollection<Tuple<NotifyEvents, object>> events = new BlockingCollection<Tuple<NotifyEvents, object>>();
            Communication comm = new Communication("127.0.0.1", port);
            comm.Notify += (nEvent, data) => events.Add(Tuple.Create(nEvent, data));
            // Each of the five Open calls aims at closedPort and must be reported as ConnectError.
            for (int i = 1; i <= 5; i++)
            {
                // Nothing has connected to the constructor's port before each attempt, so the
                // first four failures do not reopen there.
                Assert.False(server.Pending());
                comm.Open("127.0.0.1", closedPort);
                JobTests.Next(events, NotifyEvents.ConnectError);
            }
            // After the fifth error, the socket's port is back to the constructor's port.
            Assert.Equal(port, comm.devSocket.FSocketPort);
            // The pending connection on the listener shows that the reopen actually connected
            // there.
            using (TcpClient client = server.AcceptTcpClient())
                Assert.True(client.Connected);
            server.Stop();
        }
    }
}
