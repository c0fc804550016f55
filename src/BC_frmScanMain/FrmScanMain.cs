/*
 * Runs a handheld price checker: one window that reads barcodes through the Symbol.Barcode reader,
 * sends each code as an XML transaction over a shared socket, and shows the price, an error page
 * or the waiting page. Start-up is a chain of requests and replies. The constructor sends a
 * scan-info request, and AnalyseXmlTransaction answers each reply type by sending the next request
 * (login, store access, user access) or by closing the form on a refusal. Server replies arrive
 * through Comm_Notify, which passes them to the UI thread through two fields and Invoke. Reader
 * state (FSleepMode, the soft trigger and the notification flag) ties the scan loop together. A
 * static timer returns the form to the waiting page, and a scaling routine fits the designer
 * layout to the screen's size and DPI.
 */
using System;
using System.Collections.Generic;

namespace BC_frmScanMain
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Symbol.Barcode;
    using Symbol.Exceptions;
    using Microsoft.WindowsCE.Forms;

    using BC_SelectDevForm;
    using BC_frmShowMessage;
    using BC_frmWaitingProcess;
    using BC_Communication;
    using BC_DeviceSocket;
    using BC_StoreAccess;
    using BC_UserModuleAccess;
    using BC_Utilities;
    using BC_Sound;
    using BC_XmlTrx;

    /// <summary>
    /// Holds the reader, the connection and all page state; Main creates one instance, which lives
    /// until Application.Run returns.
    /// </summary>
    public class FrmScanMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Page numbers are the tab indices of tabCtrlMain, which follow the order the three pages
        /// are added in InitializeComponent, so SetPageForm can assign them straight to
        /// SelectedIndex.
        /// </summary>
        private const int PAGE_WAIT = 0;
        private const int PAGE_PRICE = 1;
        private const int PAGE_ERROR = 2;
        /// <summary>
        /// Language codes shared by FLng, labLanguage.Tag and the login reply; TranslateLabels and
        /// the page code only know these two values.
        /// </summary>
        private const int LNG_ENGLISH = 1;
        private const int LNG_FRENCH = 2;
        /// <summary>
        /// Interval that FActionTimer returns to after each tick; a shown price goes back to the
        /// waiting page after one interval.
        /// </summary>
        private const int RESET_DELAY = 15000;      // 15 seconds 
        /// <summary>
        /// ERROR_DELAY and CONNECT_ERROR_DELAY replace the interval while the error page shows, so
        /// a lost connection stays on screen twice as long as an unknown product; the next tick
        /// restores RESET_DELAY.
        /// </summary>
        private const int ERROR_DELAY = 15000;      // 15 seconds 
        private const int CONNECT_ERROR_DELAY = 30000;   // 30 seconds 
        
        /// <summary>
        /// Second argument of SetPageForm for PAGE_ERROR; it picks the timer interval and the
        /// header text, and any other value keeps the current interval and shows the search-result
        /// header.
        /// </summary>
        private const int MSG_ERROR_PROD_INVALID = 1;
        private const int MSG_ERROR_CONNECTION_LOST = 2;
        /// <summary>
        /// Shown in labVersion at start and rebuilt with a second line by TranslateLabels and by
        /// the SCAN_INFO-RESP handler.
        /// </summary>
        private const string VERSION_NO = "Version 22.1";

        /// <summary>
        /// Static, so the single connection object outlives each reconnection; connectToServer
        /// creates it on first use and subscribes Comm_Notify only at that moment.
        /// </summary>
        public static BC_Communication.Communication BcCommSock = null;
        /// <summary>
        /// True only while connectToServer closes and reopens the socket; the two-argument
        /// ShowMessage, which every updateUIHandler call reaches, stays silent during that window.
        /// </summary>
        public static bool FIsConnecting = false;
        /// <summary>
        /// Static timer whose Tick returns the form to the waiting page; SetPageForm stops and
        /// restarts it around page changes so each new page gets a full interval.
        /// </summary>
        private static System.Windows.Forms.Timer FActionTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Store number sent with price and store-access requests; starts at 1 and is replaced by
        /// the value from the SCAN_INFO-RESP reply.
        /// </summary>
        public int FStoreNo = 1;
        /// <summary>
        /// Text of the most recent successful read, set by HandleData before the price request goes
        /// out.
        /// </summary>
        public string FLastUpc = "";
        /// <summary>
        /// Set around the socket Send and Receive in SendXmlTrx; ShowWaitingMessage opens nothing
        /// while it is true.
        /// </summary>
        private bool FSendingProcess = false;
        public BC_StoreAccess.StoreAccess StoreAcc = new BC_StoreAccess.StoreAccess();
        public BC_UserModuleAccess.UserModuleAccess UserModAcc = new BC_UserModuleAccess.UserModuleAccess();

        /// <summary>
        /// Path of the XML settings file beside the executable; LoadIniFile reads it and
        /// SaveIniFile writes USER_NAME back to it.
        /// </summary>
        private string FConfigFile;
        /// <summary>
        /// Gun number, user name, password, host and port all come from LoadIniFile and feed every
        /// outgoing transaction and connection.
        /// </summary>
        private string FGunNo = "";
        private string FUserName = "";
        private string FPassword = "";
        private string FHost = "";
        private int FPort;
        /// <summary>
        /// Starts as English and is overwritten by the login reply or by the language toggle; every
        /// bilingual message picks its text from this value at the moment it is shown.
        /// </summary>
        private int FLng = LNG_ENGLISH;
        private bool FPlaySound = true;
        /// <summary>
        /// From DEBUG_MODE; when set, the constructor leaves the task bar visible and the form
        /// unmaximized, and the Down key closes the application.
        /// </summary>
        private bool FDebugMode;
        /// <summary>
        /// Set when a read arrives so MyReader_StatusNotify stops re-arming the soft trigger while
        /// the code is looked up; cleared by the price page, by the timer tick and after a failed
        /// read.
        /// </summary>
        private bool FSleepMode;

        private BC_Utilities.BcUtilities Utils = new BcUtilities();
        private BC_Sound.BcSound BcSound = new BcSound();

        /// <summary>
        /// Filled by ReceiveGetProductPriceXml for each PRODUCT_PRICE-RESP and read by SetPageForm
        /// and TranslateLabels to fill the price page.
        /// </summary>
        public BcProduct FCurProduct = new BcProduct();

        /// <summary>
        /// Guards Dispose so the sound object and the base form are released once.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Created by InitReader, released and set to null by TermReader; every reader method
        /// checks it for null first.
        /// </summary>
        private Symbol.Barcode.Reader MyReader;
        /// <summary>
        /// Buffer for each queued read; its IsPending flag keeps StartRead and RestartRead from
        /// queuing a second read.
        /// </summary>
        private Symbol.Barcode.ReaderData MyReaderData;
        /// <summary>
        /// Waiting window shown during a send; null whenever none is open, which is how
        /// ShowWaitingMessage and HideWaitingMessage tell its state.
        /// </summary>
        public BC_frmWaitingProcess.frmWaitingProcess frmWait = null;

        /// <summary>
        /// Hand-off from Comm_Notify to ProcessCommNotifications: Comm_Notify writes both fields
        /// and then runs ProcessCommNotifications on the UI thread, which reads and clears them.
        /// </summary>
        private BC_DeviceSocket.NotifyEvents notifyCommEvent;
        private object notifyCommData;

        private System.Windows.Forms.StatusBar statusBar;
        private System.Windows.Forms.Panel panBtnVersion;
        private System.Windows.Forms.Panel panLanguageErr;
        private System.Windows.Forms.Panel panLanguage;
        private System.Windows.Forms.TabPage tabPageWait;
        private System.Windows.Forms.TabPage tabPagePrice;
        private System.Windows.Forms.TabPage tabPageError;
        private System.Windows.Forms.Label labProdSearch;
        private System.Windows.Forms.Label labVersion;
        private System.Windows.Forms.Label labScanMsg;
        private System.Windows.Forms.Label labPrice;
        private System.Windows.Forms.Label labpack;
        private System.Windows.Forms.Label labDescProd;
        private System.Windows.Forms.Label labProduct;
        private System.Windows.Forms.Label labLine;
        private System.Windows.Forms.Label labUpc;
        private System.Windows.Forms.Label labScanNo;
        private System.Windows.Forms.Label labLanguage;

        private System.Windows.Forms.Label labMainError;
        private System.Windows.Forms.Label labErrorHeader;
        private System.Windows.Forms.Label lblJMSDBName;
        private System.Windows.Forms.Label labLanguageError;
        private System.Windows.Forms.Label labIpAddress;
        private System.Windows.Forms.Label labKit;
        
        /// <summary>
        /// Created once in InitReader and kept, so StopRead can unsubscribe the same delegate
        /// instances that StartRead subscribed.
        /// </summary>
        private System.EventHandler MyEventHandler;
        private System.EventHandler MyStatusHandler;
        
        /// <summary>
        /// Matches the two-argument ShowMessage; reader error handlers call it through Invoke so
        /// the dialog opens on the UI thread.
        /// </summary>
        private delegate void UpdateUIDelegate(String Message, String Caption);
        private UpdateUIDelegate updateUIHandler = null;
        /// <summary>
        /// Orientation of the last scaling pass; FrmScanMain_Resize compares it with the current
        /// screen shape to choose between a full rescale and a proportional one.
        /// </summary>
        private static bool bPortrait = true;
       
        private System.Windows.Forms.TabControl tabCtrlMain;
        /// <summary>
        /// True while ReadNotify and StatusNotify are subscribed; keeps StartRead and RestartRead
        /// from adding the handlers twice and StopRead from removing absent ones.
        /// </summary>
        private bool IsReadNotificationAttached;

        /// <summary>
        /// Native calls that GetDPIX and GetDPIY use to read the screen's pixels per inch.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = false)]
        public static extern int GetDeviceCaps(IntPtr hdc, int index);
        [DllImport("coredll.dll", SetLastError=false)]
        public static extern int GetCapture();
        [DllImport("coredll.dll", SetLastError = false)]
        public static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("coredll.dll", SetLastError = false)]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hdc);

        /// <summary>
        /// Releases BcSound only on an explicit Dispose; the base disposal runs once because
        /// disposed is set after the first call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (BcSound != null)
                    {
                        BcSound.Dispose();
                    }
                }
                base.Dispose(disposing);         
            }
            disposed = true;
        } 
            
        /// <summary>
        /// Order matters here: settings load before ConfigSound and before the scan-info request,
        /// which use FPlaySound, FGunNo and FUserName. The window handle must exist before the
        /// first send, because Comm_Notify drops notifications until IsHandleCreated is true.
        /// </summary>
        public FrmScanMain()
        {
            InitializeComponent();

            // Gives the reader error handlers a delegate they can pass to Invoke.
            updateUIHandler = new UpdateUIDelegate(this.ShowMessage);

            //Prod Version
            this.tabCtrlMain.Location = new System.Drawing.Point(this.tabCtrlMain.Location.X, this.tabCtrlMain.Location.Y - 25);
            //End

            FConfigFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath), "MelneVan.xml");
            // The settings file and its PORT element are read without a guard, so if either is
            // missing the exception leaves the constructor and Main.
            LoadIniFile();
            BcSound.ConfigSound(FPlaySound);

            // Forces the window handle into existence before Load, so Invoke in Comm_Notify can
            // run for replies to the first send.
            CreateHandle();
            // First step of the start-up chain: the SCAN_INFO-RESP reply sends the login, the
            // login reply sends store access, and the store-access reply sends user access.
            List<string> myXmlinfo = BC_XmlTrx.BCXmlTrx.GetScanInfoXml(FGunNo, FUserName);
            SendXmlTrx(myXmlinfo);

            // Starts the reset cycle at once; TimerEventProcessor returns to the waiting page and
            // re-arms the reader on each tick.
            FActionTimer.Tick += new System.EventHandler(TimerEventProcessor);
            FActionTimer.Interval = RESET_DELAY;
            FActionTimer.Enabled = true;

            // Debug mode shows and enables the window of class HHTaskBar and keeps a fixed border;
            // normal mode hides and disables that window, maximizes the form and stretches it to
            // the full screen height.
            if (FDebugMode == true)
            {
                ControlBox = false;
                FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
                WindowState = FormWindowState.Normal;
                // FindWindow gives IntPtr.Zero when no such window exists, and then the task bar
                // is left as it is.
                IntPtr notifyWin = FindWindow("HHTaskBar", string.Empty);
                if (notifyWin != IntPtr.Zero)
                {
                    ShowWindow(notifyWin, 1);
                    EnableWindow(notifyWin, true);
                    WindowState = System.Windows.Forms.FormWindowState.Normal;
                    this.Update();
                }
            }
            else
            {
                ControlBox = false;
                FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                WindowState = System.Windows.Forms.FormWindowState.Maximized;
                IntPtr notifyWin = FindWindow("HHTaskBar", string.Empty);
                if (notifyWin != IntPtr.Zero)
                {
                    ShowWindow(notifyWin, 0);
                    EnableWindow(notifyWin, false);
                    WindowState = System.Windows.Forms.FormWindowState.Maximized;
                    this.Update();
                    this.Height = Screen.PrimaryScreen.Bounds.Height;
                    this.Update();
                }
            }
            // Lets pending paint and layout messages run before Main calls DoScale.
            Application.DoEvents();
        }
        
        /// <summary>
        /// Lays out the designer size of 320 by 260. Scale later multiplies these coordinates, so a
        /// change here moves every scaled position. Both language panels and their labels share
        /// panLanguage_Click.
        /// </summary>
        private void InitializeComponent()
        {
            tabCtrlMain = new System.Windows.Forms.TabControl();
            tabPageWait = new System.Windows.Forms.TabPage();
            panLanguage = new System.Windows.Forms.Panel();
            labLanguage = new System.Windows.Forms.Label();
            labScanMsg = new System.Windows.Forms.Label();
            labProdSearch = new System.Windows.Forms.Label();
            tabPagePrice = new System.Windows.Forms.TabPage();
            labKit = new System.Windows.Forms.Label();
            labUpc = new System.Windows.Forms.Label();
            labPrice = new System.Windows.Forms.Label();
            labpack = new System.Windows.Forms.Label();
            labDescProd = new System.Windows.Forms.Label();
            labProduct = new System.Windows.Forms.Label();
            labLine = new System.Windows.Forms.Label();
            tabPageError = new System.Windows.Forms.TabPage();
            panLanguageErr = new System.Windows.Forms.Panel();
            labLanguageError = new System.Windows.Forms.Label();
            labMainError = new System.Windows.Forms.Label();
            labErrorHeader = new System.Windows.Forms.Label();
            statusBar = new System.Windows.Forms.StatusBar();
            labVersion = new System.Windows.Forms.Label();
            panBtnVersion = new System.Windows.Forms.Panel();
            labIpAddress = new System.Windows.Forms.Label();
            lblJMSDBName = new System.Windows.Forms.Label();
            labScanNo = new System.Windows.Forms.Label();
            tabCtrlMain.SuspendLayout();
            tabPageWait.SuspendLayout();
            panLanguage.SuspendLayout();
            tabPagePrice.SuspendLayout();
            tabPageError.SuspendLayout();
            panLanguageErr.SuspendLayout();
            panBtnVersion.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabCtrlMain
            // 
            this.tabCtrlMain.Controls.Add(this.tabPageWait);
            this.tabCtrlMain.Controls.Add(this.tabPagePrice);
            this.tabCtrlMain.Controls.Add(this.tabPageError);
            this.tabCtrlMain.Location = new System.Drawing.Point(0, -10);
            this.tabCtrlMain.Name = "tabCtrlMain";
            this.tabCtrlMain.SelectedIndex = 0;
            this.tabCtrlMain.Size = new System.Drawing.Size(322, 240);
            this.tabCtrlMain.TabIndex = 0;
            this.tabCtrlMain.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tabCtrlMain_KeyDown);
            // 
            // tabPageWait
            // 
            this.tabPageWait.Controls.Add(this.panLanguage);
            this.tabPageWait.Controls.Add(this.labScanMsg);
            this.tabPageWait.Controls.Add(this.labProdSearch);
            this.tabPageWait.Location = new System.Drawing.Point(4, 25);
            this.tabPageWait.Name = "tabPageWait";
            this.tabPageWait.Size = new System.Drawing.Size(314, 211);
            this.tabPageWait.Text = "Waiting";
            // 
            // panLanguage
            // 
            this.panLanguage.Controls.Add(this.labLanguage);
            this.panLanguage.Location = new System.Drawing.Point(236, 145);
            this.panLanguage.Name = "panLanguage";
            this.panLanguage.Size = new System.Drawing.Size(73, 30);
            this.panLanguage.Click += new System.EventHandler(this.panLanguage_Click);
            this.labLanguage.Click += new System.EventHandler(this.panLanguage_Click);
            // 
            // labLanguage
            // 
            this.labLanguage.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labLanguage.ForeColor = System.Drawing.Color.Blue;
            this.labLanguage.Location = new System.Drawing.Point(6, 6);
            this.labLanguage.Name = "labLanguage";
            this.labLanguage.Size = new System.Drawing.Size(56, 20);
            this.labLanguage.Tag = "1";
            this.labLanguage.Text = "French";
            this.labLanguage.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labScanMsg
            // 
            this.labScanMsg.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.labScanMsg.Location = new System.Drawing.Point(7, 61);
            this.labScanMsg.Name = "labScanMsg";
            this.labScanMsg.Size = new System.Drawing.Size(298, 26);
            this.labScanMsg.Text = "Scan your product here";
            this.labScanMsg.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labProdSearch
            // 
            this.labProdSearch.Location = new System.Drawing.Point(8, 11);
            this.labProdSearch.Name = "labProdSearch";
            this.labProdSearch.Size = new System.Drawing.Size(298, 22);
            this.labProdSearch.Text = "Product search";
            this.labProdSearch.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // tabPagePrice
            // 
            this.tabPagePrice.Controls.Add(this.labKit);
            this.tabPagePrice.Controls.Add(this.labUpc);
            this.tabPagePrice.Controls.Add(this.labPrice);
            this.tabPagePrice.Controls.Add(this.labpack);
            this.tabPagePrice.Controls.Add(this.labDescProd);
            this.tabPagePrice.Controls.Add(this.labProduct);
            this.tabPagePrice.Controls.Add(this.labLine);
            this.tabPagePrice.Location = new System.Drawing.Point(4, 25);
            this.tabPagePrice.Name = "tabPagePrice";
            this.tabPagePrice.Size = new System.Drawing.Size(314, 211);
            this.tabPagePrice.Text = "Price";
            // 
            // labKit
            // 
            this.labKit.Location = new System.Drawing.Point(218, 67);
            this.labKit.Name = "labKit";
            this.labKit.Size = new System.Drawing.Size(89, 21);
            this.labKit.Text = "[Kit]";
            this.labKit.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // labUpc
            // 
            this.labUpc.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.labUpc.Location = new System.Drawing.Point(10, 151);
            this.labUpc.Name = "labUpc";
            this.labUpc.Size = new System.Drawing.Size(297, 22);
            this.labUpc.Text = "UPC    000000000000";
            // 
            // labPrice
            // 
            this.labPrice.Font = new System.Drawing.Font("Tahoma", 26F, System.Drawing.FontStyle.Bold);
            this.labPrice.Location = new System.Drawing.Point(10, 90);
            this.labPrice.Name = "labPrice";
            this.labPrice.Size = new System.Drawing.Size(216, 52);
            this.labPrice.Text = "9999.00$";
            // 
            // labpack
            // 
            this.labpack.Location = new System.Drawing.Point(10, 67);
            this.labpack.Name = "labpack";
            this.labpack.Size = new System.Drawing.Size(184, 21);
            this.labpack.Text = "Box of X";
            // 
            // labDescProd
            // 
            this.labDescProd.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.labDescProd.Location = new System.Drawing.Point(10, 38);
            this.labDescProd.Name = "labDescProd";
            this.labDescProd.Size = new System.Drawing.Size(297, 23);
            this.labDescProd.Text = "Desc Prod";
            // 
            // labProduct
            // 
            this.labProduct.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.labProduct.Location = new System.Drawing.Point(54, 11);
            this.labProduct.Name = "labProduct";
            this.labProduct.Size = new System.Drawing.Size(253, 23);
            this.labProduct.Text = "YYY-ZZZ";
            // 
            // labLine
            // 
            this.labLine.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Regular);
            this.labLine.Location = new System.Drawing.Point(10, 11);
            this.labLine.Name = "labLine";
            this.labLine.Size = new System.Drawing.Size(38, 23);
            this.labLine.Text = "XXX";
            // 
            // tabPageError
            // 
            this.tabPageError.Controls.Add(this.panLanguageErr);
            this.tabPageError.Controls.Add(this.labMainError);
            this.tabPageError.Controls.Add(this.labErrorHeader);
            this.tabPageError.Location = new System.Drawing.Point(4, 25);
            this.tabPageError.Name = "tabPageError";
            this.tabPageError.Size = new System.Drawing.Size(314, 211);
            this.tabPageError.Text = "Error";
            // 
            // panLanguageErr
            // 
            this.panLanguageErr.Controls.Add(this.labLanguageError);
            this.panLanguageErr.Location = new System.Drawing.Point(236, 145);
            this.panLanguageErr.Name = "panLanguageErr";
            this.panLanguageErr.Size = new System.Drawing.Size(73, 30);
            this.panLanguageErr.Click += new System.EventHandler(this.panLanguage_Click);
            this.labLanguageError.Click += new System.EventHandler(this.panLanguage_Click);
            // 
            // labLanguageError
            // 
            this.labLanguageError.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.labLanguageError.ForeColor = System.Drawing.Color.Blue;
            this.labLanguageError.Location = new System.Drawing.Point(6, 6);
            this.labLanguageError.Name = "labLanguageError";
            this.labLanguageError.Size = new System.Drawing.Size(56, 20);
            this.labLanguageError.Tag = "1";
            this.labLanguageError.Text = "French";
            this.labLanguageError.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labMainError
            // 
            this.labMainError.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.labMainError.Location = new System.Drawing.Point(7, 59);
            this.labMainError.Name = "labMainError";
            this.labMainError.Size = new System.Drawing.Size(298, 26);
            this.labMainError.Text = "Veuillez vous adresser au commis";
            this.labMainError.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // labErrorHeader
            // 
            this.labErrorHeader.Location = new System.Drawing.Point(8, 9);
            this.labErrorHeader.Name = "labErrorHeader";
            this.labErrorHeader.Size = new System.Drawing.Size(298, 22);
            this.labErrorHeader.Text = "Résultat de la recherche";
            this.labErrorHeader.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // statusBar
            // 
            this.statusBar.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.statusBar.Location = new System.Drawing.Point(0, 240);
            this.statusBar.Name = "statusBar";
            this.statusBar.Size = new System.Drawing.Size(320, 20);
            // 
            // labVersion
            // 
            this.labVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labVersion.Location = new System.Drawing.Point(216, 3);
            this.labVersion.Name = "labVersion";
            this.labVersion.Size = new System.Drawing.Size(97, 39);
            this.labVersion.Text = VERSION_NO;
            this.labVersion.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // panBtnVersion
            // 
            this.panBtnVersion.Controls.Add(this.labIpAddress);
            this.panBtnVersion.Controls.Add(this.lblJMSDBName);
            this.panBtnVersion.Controls.Add(this.labScanNo);
            this.panBtnVersion.Controls.Add(this.labVersion);
            this.panBtnVersion.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panBtnVersion.Location = new System.Drawing.Point(0, 195);
            this.panBtnVersion.Name = "panBtnVersion";
            this.panBtnVersion.Size = new System.Drawing.Size(320, 45);
            // 
            // labIpAddress
            // 
            this.labIpAddress.Location = new System.Drawing.Point(92, 3);
            this.labIpAddress.Name = "labIpAddress";
            this.labIpAddress.Size = new System.Drawing.Size(136, 16);
            this.labIpAddress.Text = "IP:";
            // 
            // lblJMSDBName
            // 
            this.lblJMSDBName.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblJMSDBName.Location = new System.Drawing.Point(6, 19);
            this.lblJMSDBName.Name = "lblJMSDBName";
            this.lblJMSDBName.Size = new System.Drawing.Size(190, 16);
            // 
            // labScanNo
            // 
            this.labScanNo.Location = new System.Drawing.Point(6, 3);
            this.labScanNo.Name = "labScanNo";
            this.labScanNo.Size = new System.Drawing.Size(80, 16);
            this.labScanNo.Text = "Scan # XX";
            // 
            // FrmScanMain
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(320, 260);
            this.ControlBox = false;
            this.Controls.Add(this.panBtnVersion);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.tabCtrlMain);
            this.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FrmScanMain";
            this.Text = "Landavel Price Checker";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.FrmScanMain_Load);
            this.Closed += new System.EventHandler(this.FrmScanMain_Closed);
            this.Resize += new System.EventHandler(this.FrmScanMain_Resize);
            tabCtrlMain.ResumeLayout(false);
            tabPageWait.ResumeLayout(false);
            panLanguage.ResumeLayout(false);
            tabPagePrice.ResumeLayout(false);
            tabPageError.ResumeLayout(false);
            panLanguageErr.ResumeLayout(false);
            panBtnVersion.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        
        /// <summary>
        /// Records the starting orientation and reference size, then runs Scale. A maximized form
        /// sets bSkipMaxLen, so the first pass scales in proportion instead of capping the width at
        /// maxLength inches. On Windows CE the current size becomes the reference, so the first
        /// pass scales from the form's real size; elsewhere the 240 by 294 defaults apply.
        /// </summary>
        public void DoScale()
        {
            if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
            {
                bPortrait = false;
            }

            if (this.WindowState == FormWindowState.Maximized)
            {
                bSkipMaxLen = true;
            }

            // PlatformType is matched against three spellings of the CE platform name.
            if (Symbol.Win32.PlatformType.IndexOf("WinCE") != -1 || Symbol.Win32.PlatformType.IndexOf("WindowsCE") != -1 || Symbol.Win32.PlatformType.IndexOf("Windows CE") != -1)
            {
                resWidthReference = this.Width;
                resHeightReference = this.Height;
            }
            Scale(this);
        }

        /// <summary>
        /// Largest form side, in inches, that Scale allows before it caps the size; multiplied by
        /// the screen DPI to get pixels, e.g. 5.5 × 96 = 528.
        /// </summary>
        const double maxLength = 5.5;

        /// <summary>
        /// One-shot flag, cleared at the end of Scale, that forces the proportional branch for both
        /// axes on the next pass.
        /// </summary>
        private bool bSkipMaxLen = false;
        /// <summary>
        /// True until the first Scale finishes, and set again by Resize on an orientation change;
        /// while it is set, Scale first sizes the form to the screen and Resize ignores events.
        /// </summary>
        private bool bInitialScale = true;
        /// <summary>
        /// Form size that the current control coordinates were laid out for; Scale divides by it
        /// and then stores the new form size, so each pass scales relative to the previous one.
        /// </summary>
        private int resWidthReference = 240;
        private int resHeightReference = 294;
    
        /// <summary>
        /// Rescales the form and its controls in two independent passes, width then height. Each
        /// pass sizes the form and then multiplies Width and Left (or Height and Top) of every
        /// top-level control, and of every control directly on a tab page, by new size over
        /// reference size. Finally it stores the form size as the new reference. Controls inside
        /// panels are not visited and keep their pixel sizes.
        /// </summary>
        private static void Scale(FrmScanMain frm)
        {
            int scrWidth = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
            int scrHeight = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;

            // A landscape screen whose sides differ by more than half has its usable width cut to
            // 1.33 times its height. Example: bounds of 800 by 480 fail 800 <= 720, so a working
            // height of 454 gives a width of (int)(1.33 × 454) = 603.
            if (!(Screen.PrimaryScreen.Bounds.Width <= 1.5 * Screen.PrimaryScreen.Bounds.Height && Screen.PrimaryScreen.Bounds.Height <= 1.5 * Screen.PrimaryScreen.Bounds.Width)
                && Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
            {
                scrWidth = (int)(1.33 * scrHeight);
            }

            // get screen horizontal resolution
            float dpiX = GetDPIX();
            // First pass only. A PocketPC form takes the working width outright; other platforms
            // scale by screen width over reference. On CE, where DoScale set the reference to the
            // form's own width, that also gives the screen width; with the 240 default, a 320-wide
            // form on a 480 screen becomes 320 × 480 / 240 = 640.
            if (frm.bInitialScale)
            {
                if (Symbol.Win32.PlatformType.IndexOf("PocketPC") != -1)
                {
                    frm.Width = scrWidth;
                }
                else
                {
                    frm.Width = frm.Width * scrWidth / frm.resWidthReference;
                }
            }

            // Proportional branch, taken when the form is at most maxLength inches wide or
            // bSkipMaxLen is set. The form width is already the new one, and integer maths
            // truncates: going from 320 to 480, a label at Left 7 and Width 298 becomes 7 × 480 /
            // 320 = 10 and 298 × 480 / 320 = 447.
            if (frm.Width <= maxLength * dpiX || frm.bSkipMaxLen == true)
            {
                foreach (Control item in frm.Controls)
                {
                    item.Width = item.Width * frm.Width / frm.resWidthReference;
                    item.Left = item.Left * frm.Width / frm.resWidthReference;

                    // The tab pages themselves are skipped; only the controls placed on each page
                    // are rescaled.
                    if (item is System.Windows.Forms.TabControl)
                    {
                        foreach (TabPage tabPage in item.Controls)
                        {
                            foreach (Control c in tabPage.Controls)
                            {
                                c.Width = c.Width * frm.Width / frm.resWidthReference;
                                c.Left = c.Left * frm.Width / frm.resWidthReference;
                            }
                        }
                    }
                }
            }
            else
            {
                // Capped branch: controls are scaled by scrWidth × maxLength × dpiX / (reference ×
                // Width), so the layout fits maxLength inches. When Width equals scrWidth after
                // the first pass, this reduces to maxLength × dpiX over the reference.
                foreach (Control item in frm.Controls)
                {
                    item.Width = (int)(item.Width * scrWidth * (maxLength * dpiX) / (frm.resWidthReference * frm.Width));
                    item.Left = (int)(item.Left * scrWidth * (maxLength * dpiX) / (frm.resWidthReference * frm.Width));

                    if (item is System.Windows.Forms.TabControl)
                    {
                        foreach (TabPage tabPage in item.Controls)
                        {
                            foreach (Control c in tabPage.Controls)
                            {
                                c.Width = (int)(c.Width * scrWidth * (maxLength * dpiX) / (frm.resWidthReference * frm.Width));
                                c.Left = (int)(c.Left * scrWidth * (maxLength * dpiX) / (frm.resWidthReference * frm.Width));
                            }
                        }
                    }
                }
                // Sets the width to about maxLength × dpiX pixels: with dpiX 96 and Width 640,
                // (int)(640 × 528) / 640 = 528.
                frm.Width = (int)(frm.Width * (maxLength * dpiX)) / frm.Width;
            }

            // From here on the controls are laid out for this width, so the next pass scales
            // relative to it.
            frm.resWidthReference = frm.Width;

            // Same aspect cap for a tall portrait screen: its usable height is cut to 1.33 times
            // the width.
            if (!(Screen.PrimaryScreen.Bounds.Width <= 1.5 * Screen.PrimaryScreen.Bounds.Height && Screen.PrimaryScreen.Bounds.Height <= 1.5 * Screen.PrimaryScreen.Bounds.Width)
                && Screen.PrimaryScreen.Bounds.Height > Screen.PrimaryScreen.Bounds.Width)
            {
                scrHeight = (int)(1.33 * scrWidth);
            }

            // The height pass mirrors the width pass, using Height, Top, dpiY and
            // resHeightReference.
            float dpiY = GetDPIY();
            if (frm.bInitialScale)
            {
                if (Symbol.Win32.PlatformType.IndexOf("PocketPC") != -1)
                {
                    frm.Height = scrHeight;
                }
                else
                {
                    frm.Height = frm.Height * scrHeight / frm.resHeightReference;
                }
            }

            // Proportional height branch with the same truncation, e.g. Top 61 going from 260 to
            // 320 becomes 61 × 320 / 260 = 75.
            if (frm.Height <= maxLength * dpiY || frm.bSkipMaxLen == true)
            {
                foreach (Control item in frm.Controls)
                {
                    item.Height = item.Height * frm.Height / frm.resHeightReference;
                    item.Top = item.Top * frm.Height / frm.resHeightReference;

                    if (item is System.Windows.Forms.TabControl)
                    {
                        foreach (TabPage tabPage in item.Controls)
                        {
                            foreach (Control c in tabPage.Controls)
                            {
                                c.Height = c.Height * frm.Height / frm.resHeightReference;
                                c.Top = c.Top * frm.Height / frm.resHeightReference;
                            }
                        }
                    }
                }

            }
            else
            {
                foreach (Control item in frm.Controls)
                {
                    item.Height = (int)(item.Height * scrHeight * (maxLength * dpiY) / (frm.resHeightReference * frm.Height));
                    item.Top = (int)(item.Top * scrHeight * (maxLength * dpiY) / (frm.resHeightReference * frm.Height));

                    if (item is System.Windows.Forms.TabControl)
                    {
                        foreach (TabPage tabPage in item.Controls)
                        {
                            foreach (Control c in tabPage.Controls)
                            {
                                c.Height = (int)(c.Height * scrHeight * (maxLength * dpiY) / (frm.resHeightReference * frm.Height)); ;
                                c.Top = (int)(c.Top * scrHeight * (maxLength * dpiY) / (frm.resHeightReference * frm.Height));
                            }
                        }
                    }
                }
                // Height becomes about maxLength × dpiY pixels, the cap for this axis.
                frm.Height = (int)(frm.Height * (maxLength * dpiY)) / frm.Height;
            }

            // New height reference for the next Resize.
            frm.resHeightReference = frm.Height;

            // Clearing bInitialScale lets FrmScanMain_Resize start handling events; clearing
            // bSkipMaxLen lets the next pass test the size cap again.
            if (frm.bInitialScale)
            {
                frm.bInitialScale = false;
            }
            if (frm.bSkipMaxLen)
            {
                frm.bSkipMaxLen = false;
            }
        }
        
        /// <summary>
        /// Index 88 of GetDeviceCaps is the horizontal logical pixels per inch (LOGPIXELSX). The 90
        /// in GetDPIY is the vertical one. The device context is the screen's when no window has
        /// the capture.
        /// </summary>
        private static float GetDPIX()
        {
            IntPtr hwnd = (IntPtr)GetCapture();
            IntPtr hdc = GetDC(hwnd);
            float dpi = GetDeviceCaps(hdc, 88);
            ReleaseDC(hwnd, hdc);
            return dpi;
        }

        private static float GetDPIY()
        {
            IntPtr hwnd = (IntPtr)GetCapture();
            IntPtr hdc = GetDC(hwnd);
            float dpi = GetDeviceCaps(hdc, 90);
            ReleaseDC(hwnd, hdc);
            return dpi;
        }

        /// <summary>
        /// Win32 error code for a named object that already exists; Main compares GetLastWin32Error
        /// with it.
        /// </summary>
        internal const int ERROR_ALREADY_EXISTS = 183;

        /// <summary>
        /// Allows one running copy: a named event keyed on the assembly path is created, and if it
        /// already exists this copy messages the other copy's window and exits without building a
        /// form.
        /// </summary>
        private static void Main()
        {
            String strName = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
            // SetLastError on the CreateEvent import makes the error code readable straight after
            // the call.
            IntPtr i = CreateEvent(IntPtr.Zero, false, false, strName);
            int rc = Marshal.GetLastWin32Error();
            if (rc != ERROR_ALREADY_EXISTS)
            {
                FrmScanMain frm = new FrmScanMain();
                // Scaling runs after the constructor, which has already loaded settings and sent
                // the first transaction, and before the message loop.
                frm.DoScale();
                // A refusal in the start-up chain can close the form before it is run.
                if (!frm.IsDisposed)
                {
                    Application.Run(frm);
                }
            }
            else
            {
                // if CreateEvent() returned ERROR_ALREADY_EXISTS, then there
                // is already another instance of this executable running, so
                // retrieve it, send it a message, telling it to appear
                // and then exit this instance after closing our Event handle.
                IntPtr p = FindWindow("#NETCF_AGL_PARK_" + strName, string.Empty);
                // If the other copy's window cannot be found, this copy exits without sending
                // anything.
                if (p != IntPtr.Zero)
                {
                    Microsoft.WindowsCE.Forms.Message m = Microsoft.WindowsCE.Forms.Message.Create(p, 0x8001, IntPtr.Zero, IntPtr.Zero);
                    MessageWindow.SendMessage(ref m);
                }
            }
            // The handle is held until the message loop ends, so any launch made in the meantime
            // finds the event already existing.
            CloseHandle(i);
        }

        /// <summary>
        /// A reader that cannot be initialised closes the form once Load has returned, and skips the rest of Load.
        /// </summary>
        private void FrmScanMain_Load(object sender, System.EventArgs e)
        {
            // InitReader returns false when a reader already exists or when the device picker
            // returns no name.
            if (InitReader())
            {
                StartRead();
            }
            else
            {
                this.BeginInvoke(new MethodInvoker(this.Close));
                return;
            }
            if (Symbol.Win32.PlatformType.IndexOf("PocketPC") != -1)
            {
                this.Menu = new MainMenu();  // Button not shown on NAVI
            }
        }
        
        /// <summary>
        /// Shows a modal message centred on the working area and returns the button chosen. Reading
        /// stops first, so no scan arrives while the dialog is up, and restarts after the dialog is
        /// disposed. A question defaults to Yes and every other type to OK.
        /// </summary>
        private BC_frmShowMessage.mrResult ShowMessage(String Message, String Header, BC_frmShowMessage.MessageTypeEnum MsgType)
        {
            BC_frmShowMessage.frmShowMessage iMessage;
            BC_frmShowMessage.mrResult Result;

            if (MsgType == BC_frmShowMessage.MessageTypeEnum.MsgQuestion)
            {
                iMessage = new BC_frmShowMessage.frmShowMessage(Header, Message, MsgType, BC_frmShowMessage.mrResult.mrYes);
            }
            else
            {
                iMessage = new BC_frmShowMessage.frmShowMessage(Header, Message, MsgType, BC_frmShowMessage.mrResult.mrOk);
            }

            iMessage.Location = new System.Drawing.Point((Screen.PrimaryScreen.WorkingArea.Width - iMessage.Size.Width) / 2, (Screen.PrimaryScreen.WorkingArea.Height - iMessage.Size.Height) / 2);
            Result = BC_frmShowMessage.mrResult.mrNo;
            try
            {
                StopRead();
                iMessage.ShowDialog();
                Result = iMessage.FSelectResult;
            }
            finally
            {
                iMessage.Dispose();
            }
            StartRead();
            return Result;
        }

        /// <summary>
        /// Error-only variant, reached through updateUIHandler; it shows nothing while
        /// FIsConnecting is true.
        /// </summary>
        private void ShowMessage(String Message, String Header)
        {
            if (!FIsConnecting)
            {
                ShowMessage(Message, Header, BC_frmShowMessage.MessageTypeEnum.MsgError);
            }
        }

        private void CloseButton_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void CloseButton_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyValue == 13)
            {
                CloseButton_Click(null, e);
            }
        }

        /// <summary>
        /// Releases the reader before the base closing logic on every close path, including the
        /// hardware-error and refusal paths.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            TermReader();
            base.OnClosing(e);
        }

        /// <summary>
        /// Native imports for the single-instance event and for the task bar window.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset,
            bool bInitialState, string lpName);

        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hObject);

        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern IntPtr FindWindow(string className, string wndName);

        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern bool EnableWindow(IntPtr hwnd, bool enabled);


        /// <summary>
        /// Builds the reader, its read buffer and the two notification delegates, and applies
        /// feedback and aim settings, but subscribes nothing; StartRead attaches the handlers and
        /// queues the first read. Only an existing reader or an empty device choice returns false.
        /// Library exceptions are reported in a message box and the method still returns true.
        /// </summary>
        private bool InitReader()
        {
            if (MyReader != null)
                return false;

            try
            {
                // The picker appears only when more than one scanner device exists; otherwise the
                // default device is opened.
                if (Symbol.Barcode.Device.AvailableDevices.Length > 1)
                {
                    BC_SelectDevForm.SelectDevForm fDevList = new BC_SelectDevForm.SelectDevForm();
                    fDevList.DoScale();
                    fDevList.ShowDialog();
                    string SelectedDeviceName = fDevList.GetDeviceName();
                    // A cancelled or empty choice reports the missing device in the current
                    // language and returns false, which makes Load close the form.
                    if ((SelectedDeviceName != null) && (SelectedDeviceName != ""))
                    {
                        MyReader = new Reader(new Symbol.Barcode.Device(SelectedDeviceName));
                    }
                    else
                    {
                        if (FLng == LNG_ENGLISH)
                        {
                            ShowMessage("No Device Selected.", "Scan Not Found", BC_frmShowMessage.MessageTypeEnum.MsgError);
                        }
                        else
                        {
                            ShowMessage("Appareil en problème", "Lecteur non trouvé", BC_frmShowMessage.MessageTypeEnum.MsgError);
                        } 
                        return false;
                    }
                }
                else
                {
                    MyReader = new Reader();
                }

                // Text data up to the largest label length the library supports.
                MyReaderData = new ReaderData
                (
                    ReaderDataTypes.Text,
                    ReaderDataLengths.MaximumLabel
                );

                // Kept in fields so StopRead can remove the same instances that StartRead adds.
                MyEventHandler = new EventHandler(MyReader_ReadNotify);
                MyStatusHandler = new EventHandler(MyReader_StatusNotify);

                MyReader.Actions.Enable();

                // With PLAY_SOUND off, a BeepTime of 0 silences the success beep; otherwise 250
                // applies, with the 2670 tone set below in both cases.
                if (FPlaySound)
                {
                    MyReader.Parameters.Feedback.Success.BeepTime = 250;
                }
                else
                {
                    MyReader.Parameters.Feedback.Success.BeepTime = 0;
                }
                MyReader.Parameters.Feedback.Success.BeepFrequency = 2670;

                // Continuous aiming; SetParameters then pushes the changed parameters to the
                // device.
                MyReader.ReaderParameters.ReaderSpecific.LaserSpecific.AimType = Symbol.Barcode.AIM_TYPE.AIM_TYPE_CONTINUOUS_READ;
                MyReader.Actions.SetParameters();
            }
            catch (OperationFailureException ex)
            {
                MessageBox.Show("InitReader\nOperation Failure\n" + ex.Message + "\nResult = " + (Symbol.Results)ex.Result);
            }
            catch (InvalidRequestException ex)
            {
                MessageBox.Show("InitReader\nInvalid Request\n" + ex.Message);
            }
            catch (InvalidIndexerException ex)
            {
                MessageBox.Show("InitReader\nInvalid Indexer\n" + ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Disables and disposes the reader, then disposes the buffer. Each failure is shown in a
        /// message box, but both references are set to null regardless, so later StartRead and
        /// StopRead calls find no reader.
        /// </summary>
        private void TermReader()
        {
            if (MyReader != null)
            {
                try
                {
                    MyReader.Actions.Disable();
                    MyReader.Dispose();
                }
                catch (OperationFailureException ex)
                {
                    MessageBox.Show("TermReader\nOperation Failure\n" + ex.Message + "\nResult = " + (Symbol.Results)ex.Result);
                }
                catch (InvalidRequestException ex)
                {
                    MessageBox.Show("TermReader\nInvalid Request\n" + ex.Message);
                }
                catch (InvalidIndexerException ex)
                {
                    MessageBox.Show("TermReader\nInvalid Indexer\n" + ex.Message);
                }
                MyReader = null; // remove reference to old reader, perform clean-up
            }

            if (MyReaderData != null)
            {
                try
                {
                    MyReaderData.Dispose();
                }
                catch (OperationFailureException ex)
                {
                    MessageBox.Show("TermReader\nOperation Failure\n" + ex.Message + "\nResult = " + (Symbol.Results)ex.Result);
                }
                catch (InvalidRequestException ex)
                {
                    MessageBox.Show("TermReader\nInvalid Request\n" + ex.Message);
                }
                catch (InvalidIndexerException ex)
                {
                    MessageBox.Show("TermReader\nInvalid Indexer\n" + ex.Message);
                }
                MyReaderData = null;  // remove reference to old readerdata, perform clean-up
            }
        }

        /// <summary>
        /// Attaches the handlers once, enables the reader and queues one read. A read already
        /// pending is left to complete through ReadNotify.
        /// </summary>
        private void StartRead()
        {
            if ((MyReader != null) && (MyReaderData != null))
            {
                try
                {
                    if (!IsReadNotificationAttached)
                    {
                        MyReader.ReadNotify += MyEventHandler;
                        IsReadNotificationAttached = true;
                        MyReader.StatusNotify += MyStatusHandler;
                    }

                    // A reader that was disabled is enabled again here before a read is queued.
                    if (MyReader.Info.IsEnabled == false)
                    {
                        if (tabCtrlMain.SelectedIndex == 0 || tabCtrlMain.SelectedIndex == 1 || tabCtrlMain.SelectedIndex == 2)
                        {
                            MyReader.Actions.Enable();
                        }
                    }
                    if (MyReader.Info.IsEnabled == true)
                    {
                        if (!MyReaderData.IsPending)
                        {
                            MyReader.Actions.Read(MyReaderData);
                        }
                    }
                }
                catch (OperationFailureException ex)
                {
                    // Errors go through Invoke to the two-argument ShowMessage, which shows
                    // nothing while a connection is being opened.
                    String ErrMsg = "StartRead\nOperation Failure\n" + ex.Message + "\nResult = " + (Symbol.Results)ex.Result;
                    this.Invoke(updateUIHandler, new object[] { ErrMsg, String.Empty });
                    // A hardware error shows a second notice and closes the form, which runs
                    // TermReader through OnClosing.
                    if (ex.Result == (int)Symbol.Results.SCNR_HDWERR) // -1610612701 - SCNR_HDWERR - Hardware Error
                    {
                        ErrMsg = "The application will now exit.";
                        this.Invoke(updateUIHandler, new object[] { ErrMsg, String.Empty });
                        this.Close();
                        return;
                    }
                }
                catch (InvalidRequestException ex)
                {
                    String ErrMsg = "StartRead\nInvalid Request\n" + ex.Message;
                    this.Invoke(updateUIHandler, new object[] { ErrMsg, String.Empty });
                }
                catch (InvalidIndexerException ex)
                {
                    String ErrMsg = "StartRead\nInvalid Indexer\n" + ex.Message;
                    this.Invoke(updateUIHandler, new object[] { ErrMsg, String.Empty });
                }
            }
        }

        /// <summary>
        /// Like StartRead, but it enables the reader unconditionally and then toggles the soft
        /// trigger, so scanning resumes without a trigger press. It is called after a failed read
        /// and after an exception while handling a reply.
        /// </summary>
        private void RestartRead()
        {
            if ((MyReader != null) && (MyReaderData != null))
            {
                if (tabCtrlMain.SelectedIndex == 0 || tabCtrlMain.SelectedIndex == 1 || tabCtrlMain.SelectedIndex == 2)
                {
                    try
                    {
                        if (!IsReadNotificationAttached)
                        {
                            MyReader.ReadNotify += MyEventHandler;
                            IsReadNotificationAttached = true;
                            MyReader.StatusNotify += MyStatusHandler;
                        }

                        MyReader.Actions.Enable();

                        if (MyReader.Info.IsEnabled == true)
                        {
                            if (!MyReaderData.IsPending)
                            {
                                MyReader.Actions.Read(MyReaderData);
                            }
                            MyReader.Actions.ToggleSoftTrigger();
                        }
                    }
                    catch (OperationFailureException ex)
                    {
                        String ErrMsg = "StartRead\nOperation Failure\n" + ex.Message + "\nResult = " + (Symbol.Results)ex.Result;
                        this.Invoke(updateUIHandler, new object[] { ErrMsg, String.Empty });
                        if (ex.Result == (int)Symbol.Results.SCNR_HDWERR) // -1610612701 - SCNR_HDWERR - Hardware Error
                        {
                            ErrMsg = "The application will now exit.";
                            this.Invoke(updateUIHandler, new object[] { ErrMsg, String.Empty });
                            this.Close();
                            return;
                        }
                    }
                    catch (InvalidRequestException ex)
                    {
                        String ErrMsg = "StartRead\nInvalid Request\n" + ex.Message;
                        this.Invoke(updateUIHandler, new object[] { ErrMsg, String.Empty });
                    }
                    catch (InvalidIndexerException ex)
                    {
                        String ErrMsg = "StartRead\nInvalid Indexer\n" + ex.Message;
                        this.Invoke(updateUIHandler, new object[] { ErrMsg, String.Empty });
                    }
                }
            }
        }

        /// <summary>
        /// Detaches both handlers so nothing is delivered while a dialog is open, turns the soft
        /// trigger off and flushes the reader. ShowMessage calls it before every dialog and calls
        /// StartRead afterwards.
        /// </summary>
        private void StopRead()
        {
            if (MyReader != null)
            {
                try
                {
                    if (IsReadNotificationAttached)
                    {
                        MyReader.ReadNotify -= MyEventHandler;
                        IsReadNotificationAttached = false;
                        MyReader.StatusNotify -= MyStatusHandler;
                    }

                    if (MyReader.Info.SoftTrigger)
                    {
                        MyReader.Info.SoftTrigger = false;
                    }

                    MyReader.Actions.Flush();
                }
                catch (OperationFailureException ex)
                {
                    MessageBox.Show("StopRead\nOperation Failure\n" + ex.Message + "\nResult = " + (Symbol.Results)ex.Result);
                }
                catch (InvalidRequestException ex)
                {
                    MessageBox.Show("StopRead\nInvalid Request\n" + ex.Message);
                }
                catch (InvalidIndexerException ex)
                {
                    MessageBox.Show("StopRead\nInvalid Indexer\n" + ex.Message);
                }
            }
        }
        
        /// <summary>
        /// Re-arms the soft trigger whenever the scanner returns to IDLE, which keeps it scanning
        /// continuously. FSleepMode holds this off after a read until the price page, the timer or
        /// a failed read clears it.
        /// </summary>
        private void MyReader_StatusNotify(object sender, System.EventArgs e)
        {
            BarcodeStatus MyStatus = MyReader.GetNextStatus();
            // Every status change is echoed to the status bar, which also shows the server
            // connection text.
            statusBar.Text = MyStatus.State.ToString();

            // Requiring SoftTrigger to be false means the toggle only ever turns the trigger on.
            if (MyReader.Info.IsEnabled && (!MyReader.Info.SoftTrigger) && (!FSleepMode))
            {
                if (MyStatus.State == Symbol.Barcode.States.IDLE)
                {
                    MyReader.Actions.ToggleSoftTrigger();
                }
            }
        }

        /// <summary>
        /// Handles one completed read. FSleepMode and a cleared soft trigger stop the status
        /// handler from starting another scan while the code is looked up. A successful read goes
        /// to HandleData; other results end in RestartRead or, on a hardware error, in closing the
        /// form.
        /// </summary>
        private void MyReader_ReadNotify(object sender, System.EventArgs e)
        {
            FSleepMode = true;
            MyReader.Info.SoftTrigger = false;
            ReaderData TheReaderData = MyReader.GetNextReaderData();
            // Failed reads other than a hardware error are dropped without a message, and reading
            // starts again.
            if (TheReaderData.Result == Symbol.Results.SUCCESS)
            {
                HandleData(TheReaderData);
            }
            else
            {
                String StatusStr = "Read Failed\n"
                    + "Result = " + TheReaderData.Result.ToString();
                if (TheReaderData.Result == Symbol.Results.SCNR_HDWERR) // -1610612701 - SCNR_HDWERR - Hardware Error
                {
                    StatusStr = "The application will now exit.";
                    this.Invoke(updateUIHandler, new object[] { StatusStr, String.Empty });
                    // After Close, the reader reference is dropped here as well and nothing is
                    // restarted.
                    this.Close();
                    MyReader = null;
                    return;
                }
                else if (TheReaderData.Result == Symbol.Results.SCNR_CANCELED) // -1610612707 - SCNR_CANCELED - The operation has been canceled. 
                {
                    StatusStr = "Read Canceled\nResult = " + TheReaderData.Result.ToString();
                }
                // Clearing FSleepMode lets the status handler re-arm the trigger again after the
                // restart.
                FSleepMode = false;
                RestartRead();
            }
        }

        /// <summary>
        /// Sends the scanned text, with gun number, user and store number, as a price request;
        /// AnalyseXmlTransaction handles the reply when Comm_Notify delivers it, ending on the
        /// price or error page. StartRead runs in finally, so a read is queued again even if
        /// sending throws. FSleepMode keeps the trigger idle until that page or the timer clears
        /// it.
        /// </summary>
        private void HandleData(ReaderData TheReaderData)
        {
            try
            {
                string txtData = TheReaderData.Source + ": '" + TheReaderData.Text + "'";
                FLastUpc = TheReaderData.Text;
                List<string> mylistxml = BC_XmlTrx.BCXmlTrx.GetProductPrice(FGunNo, FUserName, TheReaderData.Text, FStoreNo);
                SendXmlTrx(mylistxml);
            }
            finally
            {
                StartRead();
            }
        }

        private bool CalcCheckSum(string pUPC)
        {
            string strWork = pUPC.Substring(0, pUPC.Length -1);
            int chkSumNo = int.Parse(pUPC.Substring(pUPC.Length - 1, 1));

            int nSum = 0;
            for (int i = 0; i < strWork.Length; i++)
            {
                string strDigit = strWork.Substring(i,1);
                if (i %2 == 0)
                {
                    nSum += (int.Parse(strDigit) * 3);
                }
                else
                {
                    nSum += int.Parse(strDigit);
                }
            }

            nSum = nSum % 10;
            nSum = (10 - nSum) % 10;

            return nSum == chkSumNo;
        }

        /// <summary>
        /// Ignored until the first Scale has run. A change of orientation since the last pass sets
        /// bInitialScale, so the form is resized to the new screen from scratch. Any other resize
        /// sets bSkipMaxLen, so the controls are scaled in proportion to the form's new size.
        /// </summary>
        private void FrmScanMain_Resize(object sender, System.EventArgs e)
        {
            if (bInitialScale)
            {
                return;
            }

            if (Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height)
            {
                if (bPortrait)
                {
                    bPortrait = false;
                    bInitialScale = true;
                    Scale(this);
                }
                else
                {
                    bSkipMaxLen = true;
                    Scale(this);
                }
            }
            else
            {
                if (!bPortrait)
                {
                    bPortrait = true;
                    bInitialScale = true;
                    Scale(this);
                }
                else
                {
                    bSkipMaxLen = true;
                    Scale(this);
                }
            }
        }

        /// <summary>
        /// Reads settings from the children of the root element. A missing optional element makes
        /// SelectSingleNode return null, and the exception that follows is caught to apply a
        /// default; the file load and the PORT element have no such guard. Also shows the device's
        /// first IP address.
        /// </summary>
        private void LoadIniFile()
        {
            System.Xml.XmlDocument myDoc = new System.Xml.XmlDocument();
            myDoc.Load(FConfigFile);
            System.Xml.XmlNode itemRoot = myDoc.DocumentElement;

            try
            {
                FGunNo = itemRoot.SelectSingleNode("GUN_NO").InnerText;
                // FLng still holds its English starting value here, so the label gets the English
                // prefix until TranslateLabels runs after login.
                if (FLng == LNG_ENGLISH)
                {
                    labScanNo.Text = "Scan # " + Convert.ToString(FGunNo);
                }
                else
                {
                    labScanNo.Text = "Lecteur # " + Convert.ToString(FGunNo);
                }
            }
            catch
            {
                // A missing gun number makes requests use "1" and leaves the label blank.
                FGunNo = "1";
                labScanNo.Text = "";
            }

            try
            {
                FUserName = itemRoot.SelectSingleNode("USER_NAME").InnerText;
            }
            catch
            {
                FUserName = "";
            }

            try
            {
                FHost = itemRoot.SelectSingleNode("HOST").InnerText;
            }
            catch
            {
                FHost = "";
            }

            try
            {
                FPassword = itemRoot.SelectSingleNode("PASSWORD").InnerText;
            }
            catch
            {
                FPassword = "";
            }

            // 4242 is passed to StrToInt32Def as the default value.
            FPort = Utils.StrToInt32Def(itemRoot.SelectSingleNode("PORT").InnerText, 4242);

            try
            {
                // Only the exact text 0, after trimming, turns sound off; any other text turns it
                // on, and a missing element leaves it on.
                if (itemRoot.SelectSingleNode("PLAY_SOUND").InnerText.Trim() == "0")
                {
                    FPlaySound = false;
                }
                else
                {
                    FPlaySound = true;
                }
            }
            catch
            {
                FPlaySound = true;
            }

            try
            {
                // DEBUG_MODE works the same way: 0 means off, any other text means on, and a
                // missing element means off.
                if (itemRoot.SelectSingleNode("DEBUG_MODE").InnerText.Trim() == "0")
                {
                    FDebugMode = false;
                }
                else
                {
                    FDebugMode = true;
                }
            }
            catch
            {
                FDebugMode = false;
            }

            string myHost = System.Net.Dns.GetHostName();
            // The first address of the host entry is shown, whatever its address family.
            string myInetAdr = System.Net.Dns.GetHostEntry(myHost).AddressList[0].ToString();
            labIpAddress.Text = "IP:" + myInetAdr;
            
        }

        /// <summary>
        /// Reloads the file, so other settings are kept, writes USER_NAME back and saves. A missing
        /// element or a failed save returns false; the load itself is outside the try.
        /// </summary>
        private bool SaveIniFile()
        {
            bool SaveIniResult = true;

            System.Xml.XmlDocument myDoc = new System.Xml.XmlDocument();
            myDoc.Load(FConfigFile);
            System.Xml.XmlNode itemRoot = myDoc.DocumentElement;

            try
            {
                itemRoot.SelectSingleNode("USER_NAME").InnerText = FUserName;
                myDoc.Save(FConfigFile);
            }
            catch
            {
                SaveIniResult = false;
            }
            return SaveIniResult;
        }

        private void SetStatusBarTxt(string pNewText)
        {
            statusBar.Text = pNewText;
        }

        /// <summary>
        /// Handles one server reply, chosen by its Header/Type text. Each start-up reply sends the
        /// next request or closes the form, and PRODUCT_PRICE-RESP picks the price or error page.
        /// Text that is blank or lacks an opening and closing Transaction tag is ignored.
        /// </summary>
        private void AnalyseXmlTransaction(string pXmlReceived)
        {
            string xERROR_MSG = "";
            string xXmlType = "";
            try
            {
                // A NUL in place of the opening angle bracket of the XML declaration is restored,
                // so LoadXml accepts the text.
                pXmlReceived = pXmlReceived.Replace("\0?xml", "<?xml");
                if (!pXmlReceived.Trim().Equals("")
                        && pXmlReceived.Contains("</Transaction>")
                        && pXmlReceived.Contains("<Transaction>"))
                {
                    // The waiting window closes as soon as a complete transaction arrives, before
                    // it is parsed.
                    HideWaitingMessage();
                    System.Xml.XmlDocument myXmlTrx = new System.Xml.XmlDocument();
                    try
                    {
                        myXmlTrx.LoadXml(pXmlReceived);
                        System.Xml.XmlNode xRoot = myXmlTrx.DocumentElement;
                        System.Xml.XmlNode xHeader = xRoot.SelectSingleNode("Header");

                        try
                        {
                            // A missing Header or Type gives an empty type, which matches no
                            // branch.
                            xXmlType = xHeader.SelectSingleNode("Type").InnerText;
                        }
                        catch
                        {
                            xXmlType = "";
                        }

                        // The type tests are separate if statements, but a reply has one type, so
                        // at most one branch runs.
                        if (xXmlType == "ACK-CONNECT")
                        {
                            this.SetStatusBarTxt("Connected to Server");
                        }

                        if (xXmlType == "LOGIN-RESP")
                        {
                            int xAccessCode = 0;

                            xAccessCode = BC_XmlTrx.BCXmlTrx.ReceiveLoginRespXml(myXmlTrx, out xERROR_MSG, out FLng);
                            // Access codes 0 and 4 or above let the session start; codes 1 to 3
                            // and any negative value are refused. E.g. code 5 translates the
                            // labels and requests store access, while code 2 shows the refusal and
                            // closes.
                            if (xAccessCode == 0 || xAccessCode >= 4)
                            {
                                // Cleared on both outcomes, so the finally block never shows the
                                // error page for a login reply.
                                xERROR_MSG = "";
                                // Storing the server's language in the tag keeps the language
                                // toggle in step with FLng.
                                labLanguage.Tag = FLng;
                                TranslateLabels(FLng);                                
                                SetPageForm(PAGE_WAIT);
                                List<string> myxml = BC_XmlTrx.BCXmlTrx.StoreAccess(FStoreNo, FGunNo, FUserName);
                                SendXmlTrx(myxml);
                            }
                            else
                            {
                                if (FLng == LNG_ENGLISH)
                                {
                                    ShowMessage(xERROR_MSG, "Connection denied, code: " + xAccessCode.ToString(), BC_frmShowMessage.MessageTypeEnum.MsgWarning);
                                }
                                else
                                {
                                    ShowMessage(xERROR_MSG, "Connexion refusé, code: " + xAccessCode.ToString(), BC_frmShowMessage.MessageTypeEnum.MsgWarning);
                                }
                                xERROR_MSG = "";

                                this.Close();
                            }
                        }

                        if (xXmlType == "USER_ACCESS-RESP")
                        { 
                            int xAccFlag;
                            int xModCode;
                            string xApplInfo = "";

                            xApplInfo = "";
                            int xAccessCode = BC_XmlTrx.BCXmlTrx.ReceiveUserAccessRespXml(myXmlTrx, out xAccFlag, out xModCode, out xApplInfo);
                            
                            // Only a refusal for module 12080 with an access code below 3 closes
                            // the application; other modules and codes leave the session running.
                            if (xModCode == 12080 && xAccessCode < 3)  // Price Checker
                            {
                                if (this.FLng == LNG_ENGLISH)
                                {
                                    ShowMessage(xERROR_MSG, "Access denied for : " + FUserName + ".   The application will quit." + xApplInfo, BC_frmShowMessage.MessageTypeEnum.MsgError);
                                }
                                else
                                {
                                    ShowMessage(xERROR_MSG, "Accès refusé pour : " + FUserName + ".   L'application va quitter." + xApplInfo, BC_frmShowMessage.MessageTypeEnum.MsgError);
                                }
                                xERROR_MSG = "";
                                this.Close();
                            }
                        }

                        if (xXmlType == "SCAN_INFO-RESP")
                        {
                            string xScanLank = "";
                            string xScanUrl = "";
                            string xLandavelDbName = "";
                            string xScanVersion = "";

                            // The store number comes from the return value; any error text left in
                            // xERROR_MSG shows the text and closes the application in the finally
                            // block.
                            FStoreNo = BC_XmlTrx.BCXmlTrx.ReceiveGetScanInfoRespXml(myXmlTrx, out xScanLank, out xScanUrl, out xLandavelDbName, out xScanVersion, out xERROR_MSG);

                            if (xLandavelDbName.Trim() != "")
                            {
                                this.lblJMSDBName.Text = "[" + xLandavelDbName + "]";
                            }
                            
                            // A non-empty scan version turns labVersion into two lines in 8 point
                            // and moves it to the top.
                            if (xScanVersion.Trim() != "")
                            {
                                this.labVersion.Text = VERSION_NO + "\n" + "Advanced Search";
                                this.labVersion.Location = new Point(this.labVersion.Location.X, 1);
                                this.labVersion.Size = new Size(this.labVersion.Size.Width, 26);
                                this.labVersion.Font = new Font(labVersion.Font.Name, (float)(8), FontStyle.Regular);
                            }

                            // The login request is sent even when this reply carried an error
                            // text; the finally block then acts on that text.
                            List<string> myXmlLogin = BC_XmlTrx.BCXmlTrx.GetLoginXml(FUserName, FPassword);
                            SendXmlTrx(myXmlLogin);
                        }

                        if (xXmlType == "STORE_ACCESS-RESP")
                        {
                            int xAccFlag = BC_XmlTrx.BCXmlTrx.ReceiveStoreAccessXml(myXmlTrx, out xERROR_MSG);
                            // A negative flag counts as zero, and zero refuses the store. A
                            // positive flag is stored, and its PriceChecker permission must still
                            // be granted.
                            if (xAccFlag < 0)
                            {
                                xAccFlag = 0;
                            }

                            if (xAccFlag > 0)
                            {
                                StoreAcc.SetAccess(xAccFlag);
                            }
                            else
                            {
                                if (this.FLng == LNG_ENGLISH)
                                {
                                    ShowMessage("The store is not allowed to use price checker.  The application will quit.", "Store not allowed", BC_frmShowMessage.MessageTypeEnum.MsgError);
                                }
                                else
                                {
                                    ShowMessage("Le magasin n'est pas autorisé à utiliser ce lecteur de prix.  L'application va terminer.", "Erreur - Magasin", BC_frmShowMessage.MessageTypeEnum.MsgError);
                                }
                                this.Close();
                                return;
                            }

                            if (StoreAcc.PriceChecker == false)
                            {
                                if (this.FLng == LNG_ENGLISH)
                                {
                                    ShowMessage("The store is not allowed to use price checker.  The application will quit.", "Store not allowed", BC_frmShowMessage.MessageTypeEnum.MsgError);
                                }
                                else
                                {
                                    ShowMessage("Le magasin n'est pas autorisé à utiliser ce lecteur de prix.  L'application va terminer.", "Erreur - Magasin", BC_frmShowMessage.MessageTypeEnum.MsgError);
                                }
                                this.Close();
                                return;
                            }

                            // Last request of the start-up chain, sent with the module code and
                            // the current language.
                            List<string> myXmllist = BC_XmlTrx.BCXmlTrx.GetUserAccessXml(FGunNo, FUserName, 12080, FLng);
                            SendXmlTrx(myXmllist);
                        }

                        if (xXmlType == "PRODUCT_PRICE-RESP")
                        {

                            BC_XmlTrx.BCXmlTrx.ReceiveGetProductPriceXml(myXmlTrx, ref FCurProduct, out xERROR_MSG);
                            // A price of zero or less is shown as an unknown product on the error
                            // page.
                            if (FCurProduct.SellPrice > 0)
                            {
                                SetPageForm(PAGE_PRICE);
                            }
                            else
                            {
                                SetPageForm(PAGE_ERROR, MSG_ERROR_PROD_INVALID);
                            }                         
                        }
                    }
                    catch (Exception Ex)
                    {
                        // Any exception while handling the reply, including malformed XML, shows
                        // the connection-lost page; the message is logged to the server and
                        // reading restarts.
                        SetPageForm(PAGE_ERROR, MSG_ERROR_CONNECTION_LOST);
                        List<string> myErrLog = BC_XmlTrx.BCXmlTrx.GetLogGunInfoXml(FGunNo, FUserName, Ex.Message, 3);
                        SendXmlTrx(myErrLog);
                        RestartRead();
                    }
                }
            }
            finally
            {
                // Handlers report failures through xERROR_MSG. A non-empty value shows the
                // connection-lost page and is logged; for SCAN_INFO-RESP it is also shown and the
                // application closes.
                if (xERROR_MSG != "")
                {
                    SetPageForm(PAGE_ERROR, MSG_ERROR_CONNECTION_LOST);
                    List<string> myErrLog = BC_XmlTrx.BCXmlTrx.GetLogGunInfoXml(FGunNo, FUserName, xERROR_MSG, 3);
                    SendXmlTrx(myErrLog);
                    if (xXmlType == "SCAN_INFO-RESP")
                    {
                        if (FLng == LNG_ENGLISH)
                        {
                            ShowMessage("Problem with XML File :" + xERROR_MSG, "Scan Error", BC_frmShowMessage.MessageTypeEnum.MsgError);
                        }
                        else
                        {
                            ShowMessage("Probleme fichier XML :" + xERROR_MSG, "Erreur Lecteur", BC_frmShowMessage.MessageTypeEnum.MsgError);
                        }
                        this.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Sends with the waiting window shown.
        /// </summary>
        public bool SendXmlTrx(List<string> pLstXmlTrx)
        {
            return SendXmlTrx(pLstXmlTrx, true);
        }
        
        /// <summary>
        /// Joins the list into one CRLF-separated message and sends it on a freshly reopened
        /// connection. Returns true only after Send and Receive complete. A null list returns false
        /// and sends nothing; an unconnected or failing socket shows the connection-lost page.
        /// </summary>
        public bool SendXmlTrx(List<string> pLstXmlTrx, bool pDisplayWaitingMsg)
        {
            bool result = false;
            if (pLstXmlTrx != null)
            {
                try
                {
                    // Passing true makes connectToServer close and reopen the socket before each
                    // send.
                    bool myResult = connectToServer(true);
                    if (myResult == true)
                    {
                        try
                        {
                            if ((FrmScanMain.BcCommSock != null) && (FrmScanMain.BcCommSock.devSocket != null) && FrmScanMain.BcCommSock.devSocket.IsConnected == true)
                            {
                                if (pDisplayWaitingMsg)
                                {
                                    // Shown before FSendingProcess is set, because
                                    // ShowWaitingMessage opens no window while a send is marked in
                                    // progress.
                                    ShowWaitingMessage();
                                }
                                FSendingProcess = true;
                                FrmScanMain.BcCommSock.devSocket.Send(string.Join("\r\n", pLstXmlTrx.ToArray()));
                                FrmScanMain.BcCommSock.devSocket.Receive();
                                result = true;
                            }
                            else
                            {
                                SetPageForm(PAGE_ERROR, MSG_ERROR_CONNECTION_LOST);
                            }
                        }
                        catch
                        {
                            SetPageForm(PAGE_ERROR, MSG_ERROR_CONNECTION_LOST);
                        }
                    }
                }
                finally
                {
                    // Reset even on failure, so the next send can show its waiting window.
                    FSendingProcess = false;
                }
            }
            return result;
        }

        public void Comm_Notify(NotifyEvents nEvent, object data)
        {
            // Notifications that arrive after the form has closed have no window to run on.
            if (!this.IsHandleCreated)
            {
                return;
            }
            // The event and data are stored in fields, and ProcessCommNotifications runs on the UI
            // thread through Invoke, which waits for it to finish, so the fields are read before
            // this call returns.
            try
            {
                object notifyLock = new object();
                lock (notifyLock)
                {
                    notifyCommEvent = nEvent;
                    notifyCommData = data;
                    this.Invoke(new System.EventHandler(this.ProcessCommNotifications));
                }
            }
            catch(Exception Ex)
            {
                // An exception from Invoke is shown in the current language.
                if (this.FLng == LNG_ENGLISH)
                {
                     ShowMessage(Ex.Message, "Scanning Problem", BC_frmShowMessage.MessageTypeEnum.MsgError);                    
                }
                else
                {
                     ShowMessage(Ex.Message, "Problème de lecture", BC_frmShowMessage.MessageTypeEnum.MsgError);                    
                }
            }
        }
        
        /// <summary>
        /// Only DataReceived does work: its text goes to AnalyseXmlTransaction. Connected, DataSent
        /// and Disconnected just clear the data, a null payload is ignored, and any exception shows
        /// the connection-lost page.
        /// </summary>
        private void ProcessCommNotifications(object sender, System.EventArgs e)
        {
            try
            {

                if (notifyCommData != null)
                {
                    switch (notifyCommEvent)
                    {
                        case NotifyEvents.Connected:
                            {
                                notifyCommData = null;
                                break;
                            }
                        case NotifyEvents.DataReceived:
                            {
                                try
                                {
                                    AnalyseXmlTransaction(notifyCommData.ToString());
                                }
                                finally
                                {
                                    notifyCommData = null;
                                }
                                break;
                            }
                        case NotifyEvents.DataSent:
                            {
                                notifyCommData = null;
                                break;
                            }
                        case NotifyEvents.Disconnected:
                            {
                                notifyCommData = null;
                                break;
                            }
                    }
                    notifyCommData = null;
                }
            }
            catch
            {
                SetPageForm(PAGE_ERROR, MSG_ERROR_CONNECTION_LOST);
            }
        }

        /// <summary>
        /// Error type 0 matches no error message, so PAGE_ERROR through this overload uses the
        /// default labels and keeps the current interval.
        /// </summary>
        private void SetPageForm(int pPageSelect)
        {
            SetPageForm(pPageSelect, 0);
        }
        /// <summary>
        /// MSG_ERROR_PROD_INVALID; 
        /// MSG_ERROR_CONNECTION_LOST; 
        /// </summary>
        /// <param name="pPageSelect"></param>
        /// <param name="pErrorType"></param>
        private void SetPageForm(int pPageSelect, int pErrorType)
        {
            // Values other than the three page constants change nothing except pumping messages at
            // the end.
            switch (pPageSelect)
            {
                case PAGE_WAIT:
                    {
                        tabCtrlMain.SelectedIndex = pPageSelect;
                        break;
                    }
                case PAGE_PRICE:
                    {
                        try
                        {
                            // The trigger is off while the labels change. The finally block clears
                            // FSleepMode, waits 250 ms and turns the trigger back on, so the
                            // status handler may re-arm it later.
                            MyReader.Info.SoftTrigger = false;

                            #region Element GUI
                            tabCtrlMain.SelectedIndex = pPageSelect;
                            // The timer is stopped here and restarted in finally, so the price
                            // stays up for one full interval.
                            FActionTimer.Enabled = false;

                            this.labLine.Text = FCurProduct.LineCode;
                            this.labProduct.Text = FCurProduct.ItemCode;
                            // Formatted as currency in the device's current culture.
                            this.labPrice.Text = Convert.ToDouble(FCurProduct.SellPrice).ToString("c");

                            if (FLng == LNG_ENGLISH)
                            {
                                labDescProd.Text = FCurProduct.ProdDescr1;
                                // A pack of more than one shows the package UPC and a line made of
                                // the pack description, "of" and the quantity. A single unit shows
                                // the item UPC and no pack line.
                                if (FCurProduct.PackQty > 1)
                                {
                                    labUpc.Text = "UPC : " + FCurProduct.UpcPkgScan;
                                    labpack.Text = FCurProduct.Pack_Descr1 + " of " + FCurProduct.PackQty;
                                }
                                else
                                {
                                    labUpc.Text = "UPC : " + FCurProduct.UPC;
                                    labpack.Text = "";
                                }
                                if (FCurProduct.IsKit)
                                {
                                    labKit.Text = "[Kit]";
                                }
                                else
                                {
                                    labKit.Text = "";
                                }
                            }
                            else
                            {
                                // The French branch uses the second descriptions and "de".
                                labDescProd.Text = FCurProduct.ProdDescr2;
                                if (FCurProduct.PackQty > 1)
                                {
                                    labUpc.Text = "UPC : " + FCurProduct.UpcPkgScan;
                                    labpack.Text = FCurProduct.Pack_Descr2 + " de " + FCurProduct.PackQty;
                                }
                                else
                                {
                                    labUpc.Text = "UPC : " + FCurProduct.UPC;
                                    labpack.Text = "";
                                }
                                if (FCurProduct.IsKit)
                                {
                                    labKit.Text = "[Kit]";
                                }
                                else
                                {
                                    labKit.Text = "";
                                }
                            }
                            #endregion                            
                        }
                        finally
                        {
                            FSleepMode = false;
                            System.Threading.Thread.Sleep(250);
                            MyReader.Info.SoftTrigger = true;
                            FActionTimer.Enabled = true;
                        }
                        break;
                    }
                case PAGE_ERROR:
                    {
                        // The timer is stopped while the interval changes and restarted once the
                        // page shows, so the error clears after that interval; the default case
                        // keeps whichever interval was set last.
                        FActionTimer.Enabled = false;
                        switch (pErrorType)
                        {
                            case MSG_ERROR_PROD_INVALID:
                                {
                                    FActionTimer.Interval = ERROR_DELAY;
                                    if (FLng == LNG_ENGLISH)
                                    {
                                        labErrorHeader.Text = "Search Result";
                                        labMainError.Text = "Please, contact clerk";
                                        labLanguageError.Text = "Français";
                                    }
                                    else
                                    {
                                        labErrorHeader.Text = "Résultat de la recherche";
                                        labMainError.Text = "Veuillez vous adresser au commis";
                                        labLanguageError.Text = "English";
                                    }
                                    break;
                                }
                            case MSG_ERROR_CONNECTION_LOST:
                                {
                                    FActionTimer.Interval = CONNECT_ERROR_DELAY;
                                    if (FLng == LNG_ENGLISH)
                                    {
                                        labErrorHeader.Text = "Connection Error";
                                        labMainError.Text = "Please, contact clerk";
                                        labLanguageError.Text = "Français";
                                    }
                                    else
                                    {
                                        labErrorHeader.Text = "Erreur de connexion";
                                        labMainError.Text = "Veuillez vous adresser au commis";
                                        labLanguageError.Text = "English";
                                    }
                                    break;
                                }
                            default:
                                {
                                    if (FLng == LNG_ENGLISH)
                                    {
                                        labErrorHeader.Text = "Search Result";
                                        labMainError.Text = "Please, contact clerk";
                                        labLanguageError.Text = "Français";
                                    }
                                    else
                                    {
                                        labErrorHeader.Text = "Résultat de la recherche";
                                        labMainError.Text = "Veuillez vous adresser au commis";
                                        labLanguageError.Text = "English";
                                    }
                                    break;
                                }

                        }

                        tabCtrlMain.SelectedIndex = pPageSelect;
                        FActionTimer.Enabled = true;
                        break;
                    }            
            }
            // Pumps messages so the new page paints before the caller continues.
            Application.DoEvents();
        }

        /// <summary>
        /// Ensures BcCommSock exists and is connected to FHost and FPort. The object is created
        /// once, and Comm_Notify is subscribed then. The socket is closed and reopened when it is
        /// missing, disconnected, aimed at another host or port, or when pForceReconnect is true.
        /// An exception closes the connection, shows the connection-lost page and returns false.
        /// </summary>
        public bool connectToServer(bool pForceReconnect)
        {
            bool result = false;
            try
            {
                if (FrmScanMain.BcCommSock == null)
                {
                    FrmScanMain.BcCommSock = new BC_Communication.Communication(FHost, FPort);
                    System.Threading.Thread.Sleep(100);
                    FrmScanMain.BcCommSock.Notify += new BC_Communication.Communication.NotifyEventHandler(Comm_Notify);
                }

                if ((FrmScanMain.BcCommSock.devSocket == null) || !FrmScanMain.BcCommSock.devSocket.MainSocket.Connected || (FrmScanMain.BcCommSock.devSocket.FServerIp != FHost || FrmScanMain.BcCommSock.devSocket.FSocketPort != FPort) || (pForceReconnect == true))
                {
                    try
                    {
                        // FIsConnecting hides two-argument messages while the socket is down and
                        // is cleared in finally.
                        FrmScanMain.FIsConnecting = true;
                        FrmScanMain.BcCommSock.Close();
                        System.Threading.Thread.Sleep(300);
                        if (!FrmScanMain.BcCommSock.Open(FHost, FPort))
                        {
                            ShowMessage(FHost + ", Port: " + FPort, "Problem Connecting to Server: ");
                        }
                        System.Threading.Thread.Sleep(300);
                    }
                    finally
                    {
                        FrmScanMain.FIsConnecting = false;
                    }
                }
                result = true;
            }
            catch
            {
                FrmScanMain.BcCommSock.Close();
                SetPageForm(PAGE_ERROR, MSG_ERROR_CONNECTION_LOST);
            }

            return result;
        }

        /// <summary>
        /// Opens at most one waiting window, and none while a send is in progress.
        /// </summary>
        public void ShowWaitingMessage()
        {
            if (!this.FSendingProcess)
            {
                if (this.frmWait == null)
                {
                    this.frmWait = new BC_frmWaitingProcess.frmWaitingProcess(this.FLng);
                    this.frmWait.Height = 84;
                    this.frmWait.Show();
                }
            }
        }

        /// <summary>
        /// Closes and disposes the window and clears the field, so a later call creates a new one;
        /// with no window open it just repaints the form.
        /// </summary>
        public void HideWaitingMessage()
        {
            if (this.frmWait != null)
            {
                this.frmWait.Close();
                this.frmWait.Dispose();
                this.frmWait = null;
            }
            else
            {
                this.Refresh();
            }
        }

        /// <summary>
        /// Runs on every tick, whatever page is shown. It closes any waiting window, clears
        /// FSleepMode, restores RESET_DELAY, returns to the waiting page and turns the soft trigger
        /// on. So a price or error page lasts one interval, and the trigger is re-armed every
        /// interval while the form is idle.
        /// </summary>
        private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            HideWaitingMessage();
            FSleepMode = false;
            FActionTimer.Enabled = false;
            FActionTimer.Interval = RESET_DELAY;
            SetPageForm(PAGE_WAIT);
            FActionTimer.Enabled = true;
            if (MyReader != null)
            {
                MyReader.Info.SoftTrigger = true;
            }
            Application.DoEvents();
        }

        /// <summary>
        /// Stops the timer, writes the user name back to the settings, and shows and enables the
        /// task bar window again; the save result is not checked.
        /// </summary>
        private void FrmScanMain_Closed(object sender, System.EventArgs e)
        {
            FActionTimer.Enabled = false;
            SaveIniFile();
            IntPtr notifyWin = FindWindow("HHTaskBar", string.Empty);
            if (notifyWin != IntPtr.Zero)
            {
                ShowWindow(notifyWin, 1);
                EnableWindow(notifyWin, true);
                WindowState = System.Windows.Forms.FormWindowState.Normal;
                this.Update();
            }
        }

        /// <summary>
        /// Rewrites the fixed texts and the product texts for one language; any value other than
        /// LNG_ENGLISH or LNG_FRENCH changes nothing. Both cases give labVersion its two-line form,
        /// whatever the scan version.
        /// </summary>
        private void TranslateLabels(int labTag)
        {
            switch (labTag)
            {
                case LNG_ENGLISH:
                    {
                        labUpc.Text = "UPC : " + FCurProduct.UPC;
                        labDescProd.Text = FCurProduct.ProdDescr1;
                        labpack.Text = FCurProduct.Pack_Descr1;
                        labScanMsg.Text = "Scan your product here";
                        labProdSearch.Text = "Product search";
                        labLanguage.Text = "French";
                        labScanNo.Text = "Scan # " + Convert.ToString(FGunNo);
                        labVersion.Text = VERSION_NO + "\n" + "Advanced Search";
                        labErrorHeader.Text = "Search Result";
                        labMainError.Text = "Please, Contact Clerk";
                        labLanguageError.Text = "French";
                        this.Text = "Landavel Price Cheker";
                        break;
                    }
                case LNG_FRENCH:
                    {
                        labUpc.Text = "UPC : " + FCurProduct.UPC;
                        labDescProd.Text = FCurProduct.ProdDescr2;
                        labpack.Text = FCurProduct.Pack_Descr2;
                        labScanMsg.Text = "Veuillez scanner un produit";
                        labProdSearch.Text = "Recherche de produit";
                        labLanguage.Text = "English";
                        labScanNo.Text = "Lecteur # " + Convert.ToString(FGunNo);
                        labVersion.Text = VERSION_NO + "\n" + "Recherche avancé";
                        labErrorHeader.Text = "Résultat de la recherche";
                        labMainError.Text = "Veuillez vous adresser au commis";
                        labLanguageError.Text = "English";
                        this.Text = "Vérificateur de prix - LANDAVEL";
                        break;
                    }
            }
        }

        /// <summary>
        /// Toggles between the two languages, taking labLanguage.Tag as the current one for both
        /// the waiting and error panels. The tag starts as the string 1, which converts to English,
        /// so the first click switches to French; a tag that cannot be converted counts as English.
        /// </summary>
        private void panLanguage_Click(object sender, System.EventArgs e)
        {
            int myValue = LNG_ENGLISH;

            try
            {
                myValue = Convert.ToInt16(labLanguage.Tag);
            }
            catch
            {
                myValue = LNG_ENGLISH;
            }

            if (myValue == LNG_ENGLISH)
            {
                labLanguage.Tag = LNG_FRENCH;
                myValue = LNG_FRENCH;
            }
            else
            {
                labLanguage.Tag = LNG_ENGLISH;
                myValue = LNG_ENGLISH;
            }
            FLng = myValue;
            TranslateLabels(FLng);
        }

        /// <summary>
        /// Up toggles the language, Down closes only in debug mode, and X closes in any mode.
        /// </summary>
        private void tabCtrlMain_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyData == Keys.Up)
            {
               panLanguage_Click(panLanguage, e);
            }

            if (e.KeyData == Keys.Down && FDebugMode)
            {
                this.Close();
            }

            if (e.KeyData == Keys.X)
            {
                this.Close();
            }


        }

    }
}
