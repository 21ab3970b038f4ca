using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace SylaZo
{
    /// <summary>
    /// Shared state of the program: its pages and windows, machine data, workers, flags and the
    /// types the pages pass between them. Static initialisers create no WPF object, so the
    /// non-UI code can load this class where WPF does not run.
    /// </summary>
    public static class Class_DataCenter
    {
        #region Names and settings
        internal const string DisplayName = "SylaZo";
        internal const string ProcessName = "SylaZo";
        // Subkey of the program's registry key where the service writes its addresses and the
        // cloud drive folders.
        internal const string AppStore = "AppStore";
        // The service's folder under a cloud drive.
        internal const string CloudBasePath = "SylaZo\\";
        // Base address of the local service SYLAZO_SERVICE on this machine.
        internal static string ServiceURL = "http://localhost:52718/";
        #endregion

        #region Windows messages
        // A message in the WM_APP range that a second copy broadcasts to bring this one back.
        internal const int WM_SHOWAPP = 0x8000 + 0x2A1;
        internal const int HWND_BROADCAST = 0xffff;

        [DllImport("user32.dll")]
        internal static extern bool PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
        #endregion

        #region Pages and windows
        internal static MainWindow Window_MainWindow;
        internal static W_LoadingPage W_LoadingPage;
        internal static W_Information W_Information;
        internal static UC_AlertBox UC_AlertBox;
        internal static UC_FileTransfer_Transfer UC_FileTransfer_Transfer;
        internal static UC_FileTransfer_Profile UC_FileTransfer_profile;
        internal static UC_FileTransfer_History UC_FileTransfer_history;
        internal static UC_SoftAP UC_SoftAP;
        #endregion

        #region Machine data
        internal static string MachineID = "";
        internal static string InternalIP = "";
        internal static string ExternalIP = "";
        internal static string GoogleDrive = "";
        internal static string Dropbox = "";
        internal static string HistoryDB = "";
        internal static string ProfileDB = "";
        internal static bool Support_FileTransfer = false;
        internal static bool Support_SoftAP = false;
        #endregion

        #region Workers
        internal static BackgroundWorker backgroundWorker = new BackgroundWorker();
        internal static Thread Thread_Timer_Mouse;
        internal static Stopwatch Stopwatch_Click = new Stopwatch();
        #endregion

        #region Flags
        internal static bool SoftAP_Status = false;
        internal static bool LoginStatus = false;
        internal static bool Information_Status = false;
        internal static int SelectPage = 0;
        // Cleared by the alert box's button to cancel a running transfer.
        internal static bool Transmission = false;
        // 1 view, 2 write, 3 delete.
        internal static int UserPermission = 0;

        /// <summary>
        /// Shows or hides the SoftAP panel.
        /// </summary>
        internal static bool ShowSoftAP
        {
            get { return Window_MainWindow.Canvas_SoftAP.Visibility == Visibility.Visible; }
            set { Window_MainWindow.Canvas_SoftAP.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// False locks the SoftAP buttons while a switch runs; true frees them again.
        /// </summary>
        internal static bool SoftAP_UI_Switch
        {
            set
            {
                Window_MainWindow.Button_SoftAP_Switch.IsEnabled = value;
                Window_MainWindow.Button_SoftAP_Slide.IsEnabled = value;
                if (UC_SoftAP != null)
                    UC_SoftAP.Button_SoftAP_Apply.IsEnabled = value;
            }
        }
        #endregion

        #region File views
        // "" is the home view.
        internal static string ShowPath_Local = "";
        internal static string ShowPath_Remote = "";
        // "Local" or "Remote": the list last pressed.
        internal static string CurrentListView = "";
        internal static int CurrentListView_Index = -1;
        #endregion

        #region History check boxes
        internal static bool Filter_ItemCheck = false;
        internal static bool Filter_AllCheck = false;
        internal static int CheckItemCounts = 0;
        internal static int HasDataCounts = 0;

        /// <summary>
        /// A row's check box changed by 1 (checked) or -1 (unchecked). Keeps the count of checked
        /// rows, the delete button and the "all" box in step with the rows. A change made by the
        /// "all" box itself leaves the "all" box alone; a single row's change sets the "all" box
        /// only when the rows now disagree with it, and its handler then skips that change.
        /// </summary>
        internal static int ChangeCheckItem
        {
            set
            {
                CheckItemCounts += value;
                if (!Filter_AllCheck)
                {
                    bool AllChecked = HasDataCounts > 0 && CheckItemCounts >= HasDataCounts;
                    if (UC_FileTransfer_history.CheckBox_All.IsChecked != AllChecked)
                        UC_FileTransfer_history.CheckBox_All.IsChecked = AllChecked;
                    else
                        Filter_ItemCheck = false;
                }
                Filter_AllCheck = false;
                UC_FileTransfer_history.Button_DeleteHistory.IsEnabled = CheckItemCounts > 0;
            }
        }
        #endregion

        #region Types
        public class ListViewData
        {
            public string Name { get; set; }
            // Folder paths end in a backslash.
            public string FullPath { get; set; }
            public bool IsDirectory { get; set; }
        }

        public class TreeViewData
        {
            public string Name { get; set; }
            public string FullPath { get; set; }

            public override string ToString()
            {
                return Name;
            }
        }

        internal enum TransDirection
        {
            LocalToRemote = 0,
            RemoteToLocal = 1,
        }

        internal class HistoryData
        {
            public int ID { get; set; }
            public string Server { get; set; }
            public string FileInfo { get; set; }
            public string Datetime { get; set; }
            public string Status { get; set; }
        }

        internal class ProfileData
        {
            public int ID { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            public int Permission { get; set; }
            public int Enable { get; set; }
        }

        internal class LanDeviceInfo
        {
            public string DeviceGUID { get; set; }
            public string DeviceName { get; set; }
            // "LAN" or "PPPOE".
            public string DeviceType { get; set; }
        }

        internal class RecordDeviceInfo
        {
            public string DeviceGUID { get; set; }
            public string SSID { get; set; }
            public string PW { get; set; }
        }

        internal class OnlineUserInfo
        {
            public string ComputerName { get; set; }
            public string MachineID { get; set; }
            public string ExternalIPPort { get; set; }
            public string InternalIP { get; set; }
        }
        #endregion

        #region Lists
        internal static List<LanDeviceInfo> List_LanDeviceInfo = new List<LanDeviceInfo>();
        internal static List<OnlineUserInfo> List_OnlineUserInfo = new List<OnlineUserInfo>();
        internal static RecordDeviceInfo recordDeviceInfo = new RecordDeviceInfo();
        internal static bool HaveOnlineUser = false;
        #endregion

        /// <summary>
        /// The text of a language key, "" when it is missing.
        /// </summary>
        internal static string LoadMultiLang(string MultiKey)
        {
            return ((App)Application.Current).GetMultiString(MultiKey);
        }

        /// <summary>
        /// Shows the alert box with a caption and, when given, a second line, a progress from 0
        /// to 100 and a button.
        /// </summary>
        internal static void ShowAlertBox(string Caption1, string Caption2 = "", int ProgressBarValue1 = -1, string ButtonText = "")
        {
            UC_AlertBox.ShowAlertBox(Caption1, Caption2, ProgressBarValue1, ButtonText);
            Window_MainWindow.Canvas_AlertBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the alert box.
        /// </summary>
        internal static void ShowAlertBox()
        {
            Window_MainWindow.Canvas_AlertBox.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// True for a path inside the service's folder of either cloud drive.
        /// </summary>
        internal static bool SearchDenyPath(string Path)
        {
            foreach (string Drive in new string[] { GoogleDrive, Dropbox })
            {
                if (!string.IsNullOrEmpty(Drive) && !string.IsNullOrEmpty(Path) && Path.StartsWith(Drive + CloudBasePath, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
