/*
 * Runs as the startup window: it creates the main window, exits if another copy of the process is
 * already running, and then polls the server from a background worker about once a second. Each
 * tick is reported to the UI thread, where an awaited probe runs; the first success at tick 4 or
 * later stops polling and calls Init, while reaching tick 60 shows an error box. Init picks
 * features from the motherboard manufacturer, builds the pages and places them in the main window,
 * and loads cloud and registry settings. It then starts a second worker that never stops and swaps
 * to the main window. That worker's ticks drive periodic registry reloads and cloud checks.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.Windows;
using QUABEVEL;

namespace SylaZo
{
    /// <summary>
    /// W_LoadingPage.xaml 的互動邏輯
    /// </summary>
    public partial class W_LoadingPage : Window
    {
        public W_LoadingPage()
        {
            InitializeComponent();
        }

        System.IntPtr hwnd = System.IntPtr.Zero;
        /// <summary>
        /// Registers this instance in Class_DataCenter as soon as the native window exists, and
        /// keeps the loading window off the taskbar.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            Class_DataCenter.W_LoadingPage = this;
            ShowInTaskbar = false;
        }
        #region Load

        /// <summary>
        /// Returns the Manufacturer of the first Win32_BaseBoard instance that WMI yields. It
        /// returns an empty string when that value is null or the query finds nothing, so Init can
        /// call ToUpper without a null check.
        /// </summary>
        static string getBaseBoardManufacturer()
        {
            WqlObjectQuery wqlOQ = new WqlObjectQuery("SELECT Manufacturer FROM Win32_BaseBoard");
            ManagementObjectSearcher MOS = new ManagementObjectSearcher(wqlOQ);
            foreach (ManagementObject moObject in MOS.Get())
            {
                if ((string)moObject.Properties["Manufacturer"].Value == null)
                    return "";
                return (string)moObject.Properties["Manufacturer"].Value;
            }
            return "";
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The main window is built before the duplicate check and before Init, which sets
            // properties on it.
            Class_DataCenter.Window_MainWindow = new MainWindow();
            DetectRepeatOpen();
            // The handlers are attached and the worker started only after the duplicate check
            // passes, because Environment.Exit does not return.
            BackgroundWorker_DetectService.WorkerReportsProgress = true;
            BackgroundWorker_DetectService.WorkerSupportsCancellation = true;
            BackgroundWorker_DetectService.DoWork += Worker_DetectService_DoWork;
            BackgroundWorker_DetectService.ProgressChanged += Worker_DetectService_ProgressChanged;
            BackgroundWorker_DetectService.RunWorkerCompleted += BackgroundWorker_DetectService_RunWorkerCompleted;
            BackgroundWorker_DetectService.RunWorkerAsync();
        }
        #endregion

        #region check whether open only one program
        //偵測程式重複執行
        private void DetectRepeatOpen()
        {
            // GetProcessesByName includes the current process, so a count above one means another
            // instance exists; WM_SHOWAPP is broadcast to top-level windows before this copy exits
            // with code 0.
            Process[] p = Process.GetProcessesByName(Class_DataCenter.ProcessName);
            if (p.Length > 1)
            {
                Class_DataCenter.PostMessage((IntPtr)Class_DataCenter.HWND_BROADCAST, Class_DataCenter.WM_SHOWAPP, IntPtr.Zero, IntPtr.Zero);
                Environment.Exit(0);
            }
        }
        #endregion

        #region Backgroundworker For Detect Server Status

        //無視間隔讓第一次做偵測
        static BackgroundWorker BackgroundWorker_DetectService = new BackgroundWorker();
        /// <summary>
        /// Keeps the polling loop running until a successful probe clears it in the progress
        /// handler.
        /// </summary>
        static bool DetectingService = true;
        /// <summary>
        /// True while a probe is in flight on the UI thread; during that time DoWork skips
        /// reporting ticks, so probes never overlap.
        /// </summary>
        static bool DetectingServiceStatus = false;

        private async void Init()
        {
            // A matching manufacturer string turns on both file transfer and SoftAP; otherwise
            // both flags keep whatever values Class_DataCenter already holds.
            if (getBaseBoardManufacturer().ToUpper().Contains("PELRAVEL"))
            {
                Class_DataCenter.Support_FileTransfer = true;
                Class_DataCenter.Support_SoftAP = true;
            }
            // The pages are created before they are placed in the main window below; UC_SoftAP is
            // created only when SoftAP is supported.
            Class_DataCenter.W_Information = new W_Information();
            Class_DataCenter.UC_AlertBox = new UC_AlertBox();
            Class_DataCenter.UC_FileTransfer_Transfer = new UC_FileTransfer_Transfer();
            Class_DataCenter.UC_FileTransfer_history = new UC_FileTransfer_History();
            // The account page exists only when file transfer is supported.
            if (Class_DataCenter.Support_FileTransfer)
                Class_DataCenter.UC_FileTransfer_profile = new UC_FileTransfer_Profile();
            if (Class_DataCenter.Support_SoftAP)
            {
                Class_DataCenter.UC_SoftAP = new UC_SoftAP();
                Class_DataCenter.Window_MainWindow.Canvas_Menu_SoftAP.Visibility = System.Windows.Visibility.Visible;
            }
            else
                Class_DataCenter.Window_MainWindow.Canvas_Menu_SoftAP.Visibility = System.Windows.Visibility.Collapsed;
            // Each canvas is cleared before its page is added, so it holds a single instance, and
            // the transfer tab is selected as the starting view.
            Class_DataCenter.Window_MainWindow.Canvas_AlertBox.Children.Clear();
            Class_DataCenter.Window_MainWindow.Canvas_AlertBox.Children.Add(Class_DataCenter.UC_AlertBox);
            Class_DataCenter.Window_MainWindow.Canvas_Sub.Children.Clear();
            Class_DataCenter.Window_MainWindow.Canvas_Sub.Children.Add(Class_DataCenter.UC_FileTransfer_Transfer);
            Class_DataCenter.Window_MainWindow.RadioButton_FileTransfer.IsChecked = true;
            Class_DataCenter.Window_MainWindow.Canvas_SoftAP.Children.Clear();
            if (Class_DataCenter.Support_SoftAP)
                Class_DataCenter.Window_MainWindow.Canvas_SoftAP.Children.Add(Class_DataCenter.UC_SoftAP);

            // The registry and WMI values are read only after the cloud status call completes.
            await Class_WebClient.GetCloudStatus();

            // MachineID takes the first SID that WMI returns for Win32_UserAccount.
            Class_DataCenter.MachineID = Class_WMI.GetWMIValue("Win32_UserAccount", "SID")[0];
            Class_DataCenter.InternalIP = Class_Registry.GetKeyValue(Class_DataCenter.AppStore, "InternalIP");
            Class_DataCenter.ExternalIP = Class_Registry.GetKeyValue(Class_DataCenter.AppStore, "ExternalIP");
            Class_DataCenter.GoogleDrive = Class_Registry.GetKeyValue(Class_DataCenter.AppStore, "GoogleDrive");
            Class_DataCenter.Dropbox = Class_Registry.GetKeyValue(Class_DataCenter.AppStore, "Dropbox");
            // With neither cloud folder recorded, the install-cloud prompt appears at once instead
            // of waiting for the first periodic check at tick 19.
            if (string.IsNullOrEmpty(Class_DataCenter.GoogleDrive) && string.IsNullOrEmpty(Class_DataCenter.Dropbox))
            {
                Class_DataCenter.Window_MainWindow.TextBlock_QA.Text = Class_DataCenter.LoadMultiLang("M_Prompt_FileTransfer_InstallCloud");
                Class_DataCenter.Window_MainWindow.Grid_QA.Visibility = Visibility.Visible;
            }
            // Database paths sit under the system drive, for example C:\PELRAVEL\PELRAVEL
            // Cloud\HistoryDB.db.
            Class_DataCenter.HistoryDB = Environment.GetEnvironmentVariable("SystemDrive") + "\\PELRAVEL\\PELRAVEL Cloud\\" + "HistoryDB.db";
            Class_DataCenter.ProfileDB = Environment.GetEnvironmentVariable("SystemDrive") + "\\PELRAVEL\\PELRAVEL Cloud\\" + "ProfileDB.db";
            // The database paths are set before the file list refresh and before the periodic
            // worker starts.
            await Class_FileTransfer_Transfer.RefreshFileList(true);
            // The handlers are attached once, because Init runs only after polling has stopped.
            Class_DataCenter.backgroundWorker.WorkerReportsProgress = true;
            Class_DataCenter.backgroundWorker.WorkerSupportsCancellation = true;
            Class_DataCenter.backgroundWorker.DoWork += Worker_DoWork;
            Class_DataCenter.backgroundWorker.ProgressChanged += Worker_ProgressChanged;
            Class_DataCenter.backgroundWorker.RunWorkerAsync();

            // Only after setup finishes is the loading window hidden, not closed, and the main
            // window shown; online users are loaded last.
            this.Hide();
            Class_DataCenter.Window_MainWindow.Show();
            if (Class_DataCenter.UC_FileTransfer_Transfer != null)
                Class_Cloud.LoadOnlineUser();
        }

        private void Worker_DetectService_DoWork(object sender, DoWorkEventArgs e)
        {
            // Ticks about once a second. Tick 60 waits for a probe still awaiting; once it is
            // reported the loop ends and the worker completes.
            int SecCounter = 0;
            while (DetectingService) //Main loop
            {
                // While a probe is running, ticks below 60 still advance without being reported,
                // so time spent waiting counts toward the timeout.
                if (!DetectingServiceStatus)
                    BackgroundWorker_DetectService.ReportProgress(SecCounter);
                else if (SecCounter == 60)
                    SecCounter--;
                SecCounter++;
                // Tick 60 is reported before this return, so the progress handler receives 60 and
                // shows the error box.
                if (SecCounter > 60) //TimeOut.
                    return;
                System.Threading.Thread.Sleep(1000);
            }
        }

        private async void Worker_DetectService_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Set first so DoWork stops reporting while the await below is pending; both probe
            // outcomes clear it again.
            DetectingServiceStatus = true;
            if (e.ProgressPercentage < 60)
            {
                // A success on ticks 0 to 3 only clears the busy flag. From tick 4 on it also ends
                // the loop and calls Init, so even a server that answers at once gets Init no
                // earlier than about four seconds in.
                if (await Class_APP.DetectServerStatus())
                {
                    DetectingServiceStatus = false;
                    if (e.ProgressPercentage > 3) //至少要1+2sec，等findwindow 完成意義才有
                    {
                        DetectingService = false;
                        Init();
                    }
                }
                else
                    DetectingServiceStatus = false;
            }
            else
            {
                // Reached only on tick 60, the timeout, and shows a modal error box built from
                // message keys.
                new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_Error_APP_CodeNum", "%1", "00000001", "", "M_Msgbox_OK", "").ShowDialog();
            }
            return;
        }

        private void BackgroundWorker_DetectService_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs once the polling loop ends, either after a successful probe or after the
            // timeout.
            BackgroundWorker_DetectService.Dispose();
            return;
        }
        #endregion

        #region Run RSS Thread
        /// <summary>
        /// Loops forever: the counter runs from 0 to 60 and then wraps, so each value is reported
        /// about once every 61 seconds. For example, after 60 is reported the counter becomes 61,
        /// and the next pass resets it to 0.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            int SecCounter = 0;

            while (true)
            {
                if (SecCounter > 60) //Restart the cycle.
                    SecCounter = 0;
                Class_DataCenter.backgroundWorker.ReportProgress(SecCounter);
                SecCounter++;
                System.Threading.Thread.Sleep(1000);
            }
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // These handlers run on the UI thread, so they can touch the main window directly.
            // Tick 50 rereads the registry values, so the check at tick 59 in the same cycle uses
            // fresh values; ticks 19, 39 and 59 all run the same cloud check.
            switch (e.ProgressPercentage)
            {
                case 19:
                    // With no cloud folder, the prompt is shown only if it is not already up and
                    // neither the transfer sub page nor the SoftAP canvas is visible, and
                    // HaveOnlineUser is cleared; otherwise the prompt is hidden and online users
                    // are reloaded.
                    if (string.IsNullOrEmpty(Class_DataCenter.GoogleDrive) && string.IsNullOrEmpty(Class_DataCenter.Dropbox))
                    {
                        if (Class_DataCenter.UC_FileTransfer_Transfer != null && Class_DataCenter.UC_FileTransfer_Transfer.Canvas_SubPage.Visibility != Visibility.Visible && Class_DataCenter.Window_MainWindow.Grid_QA.Visibility != Visibility.Visible && Class_DataCenter.Window_MainWindow.Canvas_SoftAP.Visibility != Visibility.Visible)
                        {
                            Class_DataCenter.Window_MainWindow.TextBlock_QA.Text = Class_DataCenter.LoadMultiLang("M_Prompt_FileTransfer_InstallCloud");
                            Class_DataCenter.Window_MainWindow.Grid_QA.Visibility = Visibility.Visible;
                        }
                        Class_DataCenter.HaveOnlineUser = false;
                    }
                    else
                    {
                        Class_DataCenter.Window_MainWindow.Grid_QA.Visibility = Visibility.Collapsed;
                        if (Class_DataCenter.UC_FileTransfer_Transfer != null)
                            Class_Cloud.LoadOnlineUser();
                    }
                    break;
                case 39:
                    // Same check as tick 19.
                    if (string.IsNullOrEmpty(Class_DataCenter.GoogleDrive) && string.IsNullOrEmpty(Class_DataCenter.Dropbox))
                    {
                        if (Class_DataCenter.UC_FileTransfer_Transfer != null && Class_DataCenter.UC_FileTransfer_Transfer.Canvas_SubPage.Visibility != Visibility.Visible && Class_DataCenter.Window_MainWindow.Grid_QA.Visibility != Visibility.Visible && Class_DataCenter.Window_MainWindow.Canvas_SoftAP.Visibility != Visibility.Visible)
                        {
                            Class_DataCenter.Window_MainWindow.TextBlock_QA.Text = Class_DataCenter.LoadMultiLang("M_Prompt_FileTransfer_InstallCloud");
                            Class_DataCenter.Window_MainWindow.Grid_QA.Visibility = Visibility.Visible;
                        }
                        Class_DataCenter.HaveOnlineUser = false;
                    }
                    else
                    {
                        Class_DataCenter.Window_MainWindow.Grid_QA.Visibility = Visibility.Collapsed;
                        if (Class_DataCenter.UC_FileTransfer_Transfer != null)
                            Class_Cloud.LoadOnlineUser();
                    }
                    break;
                case 59:
                    // Same check as tick 19.
                    if (string.IsNullOrEmpty(Class_DataCenter.GoogleDrive) && string.IsNullOrEmpty(Class_DataCenter.Dropbox))
                    {
                        if (Class_DataCenter.UC_FileTransfer_Transfer != null && Class_DataCenter.UC_FileTransfer_Transfer.Canvas_SubPage.Visibility != Visibility.Visible && Class_DataCenter.Window_MainWindow.Grid_QA.Visibility != Visibility.Visible && Class_DataCenter.Window_MainWindow.Canvas_SoftAP.Visibility != Visibility.Visible)
                        {
                            Class_DataCenter.Window_MainWindow.TextBlock_QA.Text = Class_DataCenter.LoadMultiLang("M_Prompt_FileTransfer_InstallCloud");
                            Class_DataCenter.Window_MainWindow.Grid_QA.Visibility = Visibility.Visible;
                        }
                        Class_DataCenter.HaveOnlineUser = false;
                    }
                    else
                    {
                        Class_DataCenter.Window_MainWindow.Grid_QA.Visibility = Visibility.Collapsed;
                        if (Class_DataCenter.UC_FileTransfer_Transfer != null)
                            Class_Cloud.LoadOnlineUser();
                    }
                    break;
                case 50:
                    Class_DataCenter.InternalIP = Class_Registry.GetKeyValue(Class_DataCenter.AppStore, "InternalIP");
                    Class_DataCenter.ExternalIP = Class_Registry.GetKeyValue(Class_DataCenter.AppStore, "ExternalIP");
                    Class_DataCenter.GoogleDrive = Class_Registry.GetKeyValue(Class_DataCenter.AppStore, "GoogleDrive");
                    Class_DataCenter.Dropbox = Class_Registry.GetKeyValue(Class_DataCenter.AppStore, "Dropbox");
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
