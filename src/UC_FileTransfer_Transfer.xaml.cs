/*
 * Code-behind for a WPF file-transfer page with two panes: one for the local machine and one for a
 * remote computer picked from the online-user list. Login checks the picked entry against
 * Class_DataCenter.List_OnlineUserInfo, calls Class_WebClient.Login, then stores the permission
 * level and parses the remote top-level listing. Home, back, refresh, typed paths, tree selection
 * and folder double clicks all go to Class_FileTransfer_Transfer.RefreshFileList with true for
 * local and false for remote, and transfers go to TransData with a direction. Shared state lives
 * in static Class_DataCenter members: the shown paths, LoginStatus, UserPermission, the click
 * stopwatch and the last pressed list. UserPermission gates remote work: 3 for delete and the
 * remote menu, 2 or more for new folder and rename, above 1 for upload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SylaZo
{
    /// <summary>
    /// UC_FileTransfer_Transfer.xaml 的互動邏輯
    /// </summary>
    public partial class UC_FileTransfer_Transfer : UserControl
    {
        /// <summary>
        /// Same shape as MouseButtonEventArgs.GetPosition, so the mouse handlers can pass
        /// e.GetPosition as a method group and the hit test can ask for the pointer relative to any
        /// row container.
        /// </summary>
        private delegate Point GetPositionDelegate(IInputElement element);

        /// <summary>
        /// Static, so one flag is shared by every instance of this control: the setup in
        /// UserControl_Loaded runs once per process, not once per instance or per load.
        /// </summary>
        private static bool Init = false;

        public UC_FileTransfer_Transfer()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Loaded fires every time the control enters the visual tree, and the Init guard stops a
        /// later load from clearing the remote computer list again.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Init == false)
            {
                Label_Local_HostName.Content = Class_DataCenter.LoadMultiLang("T_Hostname") + " : " + Environment.MachineName;

                //Load Customer List Data
                ComboBox_RemoteComputer.Items.Clear();
                // Until real online users arrive, the combo holds one localized placeholder line,
                // selected at index 0 so SelectedIndex is not -1.
                ComboBox_RemoteComputer.Items.Add(Class_DataCenter.LoadMultiLang("M_Alert_NoOnlineUser"));
                ComboBox_RemoteComputer.SelectedIndex = 0;

                // Hidden keeps the button's layout space, unlike Collapsed.
                if (Class_DataCenter.Support_FileTransfer == false) Button_Setting.Visibility = Visibility.Hidden;

                Init = true;
            }
        }
        /// <summary>
        /// Fills the main window's shared help panel with the localized install prompt and shows
        /// it. CloudInstall_Close_Click hides the same panel.
        /// </summary>
        private void Button_QA_Click(object sender, RoutedEventArgs e)
        {
            Class_DataCenter.Window_MainWindow.TextBlock_QA.Text = Class_DataCenter.LoadMultiLang("M_Prompt_FileTransfer_InstallCloud");
            Class_DataCenter.Window_MainWindow.Grid_QA.Visibility = Visibility.Visible;
        }
        private void CloudInstall_Close_Click(object sender, RoutedEventArgs e)
        {
            Class_DataCenter.Window_MainWindow.Grid_QA.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// One button toggles the session: with LoginStatus false it logs in, and with it true it
        /// logs out. With no combo selection (-1) it asks Class_Cloud to reload the online users.
        /// </summary>
        private async void Button_Login_Click(object sender, RoutedEventArgs e)
        {
            if (ComboBox_RemoteComputer.SelectedIndex > -1)
            {
                if (Class_DataCenter.LoginStatus == false)
                {
                    //Check TextBox null
                    if (string.IsNullOrEmpty(TextBox_ID.Text) || string.IsNullOrEmpty(PasswordBox_PW.Password))
                    {
                        // W_Msgbox takes resource keys, not literal text.
                        W_Msgbox msgbox = new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_Login_InputData", "", "M_Msgbox_OK");
                        msgbox.ShowDialog();
                    }
                    else
                    {
                        //判斷是否為遠端
                        if (ComboBox_RemoteComputer.SelectedValue.ToString().Equals(Class_DataCenter.List_OnlineUserInfo[ComboBox_RemoteComputer.SelectedIndex].ComputerName))
                        {
                            //Get Online Remote User Information
                            Class_DataCenter.OnlineUserInfo os = Class_DataCenter.List_OnlineUserInfo[ComboBox_RemoteComputer.SelectedIndex];
                            // Reached only when the selected entry's text equals ComputerName at
                            // the same index of List_OnlineUserInfo, so the combo items and that
                            // list must stay in the same order; on a mismatch the handler does
                            // nothing.
                            string RemoteName = os.ComputerName;
                            string RemoteMachine = os.MachineID;
                            string RemoteExternalIP = os.ExternalIPPort;
                            string RemoteInternalIP = os.InternalIP;

                            //Reject when Local Machine Information is Missing, Remote Machine is the Local One, or Remote Shares the Local IP (Except 0.0.0.0)
                            if (string.IsNullOrEmpty(Class_DataCenter.MachineID) || string.IsNullOrEmpty(Class_DataCenter.ExternalIP) || string.IsNullOrEmpty(Class_DataCenter.InternalIP) || RemoteMachine.Equals(Class_DataCenter.MachineID) || (RemoteInternalIP.Equals(Class_DataCenter.InternalIP) && !RemoteInternalIP.Equals("0.0.0.0")))
                            {
                                // Any empty local identity value, a remote MachineID equal to
                                // ours, or an identical internal IP refuses the login. The one
                                // exception is when both sides report the all-zero address, so two
                                // machines reporting it can still connect.
                                Class_DataCenter.LoginStatus = false;
                                W_Msgbox msgbox = new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_Error_Login", "", "M_Msgbox_OK");
                                msgbox.ShowDialog();
                            }
                            else
                            {
                                //Try to Login Remote Computer
                                Class_DataCenter.ShowAlertBox(Class_DataCenter.LoadMultiLang("M_Logining"));

                                // Awaited, so the window keeps running while the request is out;
                                // the alert shown just before stays up until the result arrives.
                                bool returnvalue = await Class_WebClient.Login(TextBox_ID.Text, PasswordBox_PW.Password, RemoteMachine, RemoteExternalIP, RemoteInternalIP);

                                // Thread.Sleep runs on the UI thread here, so the window pauses
                                // 200 ms before ShowAlertBox is called without text to end the
                                // alert shown above.
                                System.Threading.Thread.Sleep(200);
                                Class_DataCenter.ShowAlertBox();

                                if (returnvalue)
                                {
                                    //Get Remote Login Information
                                    Label_Remote_HostName.Content = Class_DataCenter.LoadMultiLang("T_Servername") + " : " + RemoteName;

                                    //Check Permission
                                    Class_DataCenter.UserPermission = await Class_WebClient.CheckPermission();
                                    // LoginStatus turns true only after UserPermission has been
                                    // stored, so code that sees the logged-in state also sees the
                                    // new level.
                                    Class_DataCenter.LoginStatus = true;

                                    //Remote Login Success, Show File List
                                    string ShowFileList = await Class_WebClient.GetPathFileList(false, "");
                                    // false selects the remote pane; the empty path is the same
                                    // top-level listing that the remote Home button requests.
                                    Class_FileTransfer_Transfer.Parse_FileList(false, true, ShowFileList);
                                }
                                else
                                {
                                    Class_DataCenter.LoginStatus = false;
                                    W_Msgbox msgbox = new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_Error_Login", "", "M_Msgbox_OK");
                                    msgbox.ShowDialog();
                                }

                            }
                        }
                    }
                }
                else
                {
                    // Clears the remote header and LoginStatus so the next press of the same
                    // button takes the login branch again.
                    Class_WebClient.Logout();
                    Label_Remote_HostName.Content = "";
                    Class_DataCenter.LoginStatus = false;
                }
            }
            else
            {
                //Refresh User List
                Class_Cloud.LoadOnlineUser();
            }
        }
        /// <summary>
        /// The profile store is created first if the check reports it missing, so LoadProfileDB has
        /// a database to read. Canvas_SubPage holds one sub page at a time, which is why Children
        /// is cleared before the shared instance is added.
        /// </summary>
        private async void Button_Setting_Click(object sender, RoutedEventArgs e)
        {
            if (Class_DataCenter.UC_FileTransfer_profile != null)
            {
                if(await Class_SQLite.CheckSQlite_ProfileDB() == false) await Class_SQLite.CreateSQlite_ProfileDB();
                Canvas_SubPage.Children.Clear();
                Canvas_SubPage.Children.Add(Class_DataCenter.UC_FileTransfer_profile);
                Canvas_SubPage.Visibility = Visibility.Visible;
                await Class_DataCenter.UC_FileTransfer_profile.LoadProfileDB();
            }
        }
        /// <summary>
        /// Same sub-page pattern as the settings button, showing the shared history page and
        /// loading its records after it becomes visible; nothing happens while that instance is
        /// null.
        /// </summary>
        private async void Button_History_Click(object sender, RoutedEventArgs e)
        {
            if (Class_DataCenter.UC_FileTransfer_history != null)
            {
                Canvas_SubPage.Children.Clear();
                Canvas_SubPage.Children.Add(Class_DataCenter.UC_FileTransfer_history);
                Canvas_SubPage.Visibility = Visibility.Visible;
                await Class_DataCenter.UC_FileTransfer_history.Load_HistoryDB();
            }
        }
        /// <summary>
        /// Reloads the path the local pane shows now, so changes made outside the program appear.
        /// </summary>
        private async void Button_Local_Refresh_Click(object sender, RoutedEventArgs e)
        {
            await Class_FileTransfer_Transfer.RefreshFileList(true, Class_DataCenter.ShowPath_Local);
        }
        /// <summary>
        /// Reloads the path the remote pane shows now.
        /// </summary>
        private async void Button_Remote_Refresh_Click(object sender, RoutedEventArgs e)
        {
            await Class_FileTransfer_Transfer.RefreshFileList(false, Class_DataCenter.ShowPath_Remote);
        }
        /// <summary>
        /// Does nothing in the top-level listing (empty ShowPath_Local) or without a selection.
        /// Selected items are deleted one after another, each awaited, and the list reloads once at
        /// the end. Local deletion has no permission check and no deny handling.
        /// </summary>
        private async void Button_Local_Delete_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(Class_DataCenter.ShowPath_Local) && ListView_Local.SelectedItems.Count > 0)
            {
                string ReturnValue = "";
                foreach (Class_DataCenter.ListViewData obj in ListView_Local.SelectedItems)
                {
                    //false--remote, true--local
                    ReturnValue = await Class_WebClient.DeleteFile(true, obj.FullPath);
                }

                await Class_FileTransfer_Transfer.RefreshFileList(true, Class_DataCenter.ShowPath_Local);
            }
        }
        /// <summary>
        /// Remote deletion needs UserPermission 3. Items go in selection order, and the first
        /// "Deny" reply hides the processing alert, shows one message and skips the rest. The
        /// listing is still refreshed afterwards, so items already deleted disappear.
        /// </summary>
        private async void Button_Remote_Delete_Click(object sender, RoutedEventArgs e)
        {
            if (Class_DataCenter.UserPermission == 3)
            {
                if (!string.IsNullOrEmpty(Class_DataCenter.ShowPath_Remote) && ListView_Remote.SelectedItems.Count > 0)
                {
                    Class_DataCenter.ShowAlertBox(Class_DataCenter.LoadMultiLang("M_FileProcessing"));

                    string ReturnValue = "";
                    foreach (Class_DataCenter.ListViewData obj in ListView_Remote.SelectedItems)
                    {
                        //false--remote, true--local
                        ReturnValue = await Class_WebClient.DeleteFile(false, obj.FullPath);
                        if (ReturnValue.Equals("Deny"))
                        {
                            Class_DataCenter.ShowAlertBox();
                            W_Msgbox msgbox = new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_FileTransfer_Deny", "", "M_Msgbox_OK");
                            msgbox.ShowDialog();
                            break;
                        }
                    }

                    await Class_FileTransfer_Transfer.RefreshFileList(false, Class_DataCenter.ShowPath_Remote);
                }
            }
        }
        /// <summary>
        /// The empty path returns the local pane to its top-level listing, where delete, new
        /// folder, transfer and the context menu stay off.
        /// </summary>
        private async void Button_Local_Home_Click(object sender, RoutedEventArgs e)
        {
            await Class_FileTransfer_Transfer.RefreshFileList(true, "");
        }
        private async void Button_Remote_Home_Click(object sender, RoutedEventArgs e)
        {
            await Class_FileTransfer_Transfer.RefreshFileList(false, "");
        }
        /// <summary>
        /// Moves one level up by cutting at the last backslash before the final character, which
        /// skips a trailing separator. Example: "C:\Data\Sub\" (length 12) searches back from index
        /// 10, finds index 7 and gives "C:\Data" with no trailing separator. For "C:\" nothing is
        /// found, so the result is "", the top-level listing.
        /// </summary>
        private async void Button_Local_Back_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(Class_DataCenter.ShowPath_Local))
            {
                string BackPath = "";
                int sub = Class_DataCenter.ShowPath_Local.LastIndexOf(@"\", Class_DataCenter.ShowPath_Local.Length - 2);
                if (sub > -1) BackPath = Class_DataCenter.ShowPath_Local.Substring(0, sub); else BackPath = "";

                await Class_FileTransfer_Transfer.RefreshFileList(true, BackPath);
            }
        }
        /// <summary>
        /// Remote counterpart of the local back handler, with the same cut rule applied to
        /// ShowPath_Remote.
        /// </summary>
        private async void Button_Remote_Back_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(Class_DataCenter.ShowPath_Remote))
            {
                string BackPath = "";
                int sub = Class_DataCenter.ShowPath_Remote.LastIndexOf(@"\", Class_DataCenter.ShowPath_Remote.Length - 2);
                if (sub > -1) BackPath = Class_DataCenter.ShowPath_Remote.Substring(0, sub); else BackPath = "";

                await Class_FileTransfer_Transfer.RefreshFileList(false, BackPath);
            }
        }
        /// <summary>
        /// The new folder path is the shown path plus the typed name, so it relies on
        /// ShowPath_Local ending in a backslash. For example, "D:\Work\" plus "New" gives
        /// "D:\Work\New\". A cancelled dialog creates nothing.
        /// </summary>
        private async void Button_Local_AddNewFolder_Click(object sender, RoutedEventArgs e)
        {
            //Check current Path is not Library Path
            if (!string.IsNullOrEmpty(Class_DataCenter.ShowPath_Local))
            {
                W_InputBox win = new W_InputBox("M_Alert_InputFolderName", "M_Alert_InputFolderDescription");
                win.ShowDialog();

                if (win.messageBoxResult == MessageBoxResult.OK)
                {
                    string AddNewFolderPath = Class_DataCenter.ShowPath_Local + win.InputData;
                    // The last character always exists here, because the shown path was checked to
                    // be non-empty.
                    if (!AddNewFolderPath[AddNewFolderPath.Length - 1].Equals('\\')) AddNewFolderPath = AddNewFolderPath + @"\";
                    win = null;

                    //false--remote, true--local
                    await Class_FileTransfer_Transfer.AddNewFolder(true, AddNewFolderPath);
                }
            }
        }
        /// <summary>
        /// Needs UserPermission 2 or higher and a non-empty remote path. It builds the folder path
        /// the same way as the local handler and passes false so AddNewFolder acts on the remote
        /// side.
        /// </summary>
        private async void Button_Remote_AddNewFolder_Click(object sender, RoutedEventArgs e)
        {
            //Check Permission
            if (Class_DataCenter.UserPermission >= 2)
            {
                //Check current Path is not Library Path
                if (!string.IsNullOrEmpty(Class_DataCenter.ShowPath_Remote))
                {
                    W_InputBox win = new W_InputBox("M_Alert_InputFolderName", "M_Alert_InputFolderDescription");
                    win.ShowDialog();

                    if (win.messageBoxResult == MessageBoxResult.OK)
                    {
                        string AddNewFolderPath = Class_DataCenter.ShowPath_Remote + win.InputData;
                        if (!AddNewFolderPath[AddNewFolderPath.Length - 1].Equals('\\')) AddNewFolderPath = AddNewFolderPath + @"\";
                        win = null;

                        //false--remote, true--local
                        await Class_FileTransfer_Transfer.AddNewFolder(false, AddNewFolderPath);
                    }
                }
            }
        }
        /// <summary>
        /// On Enter, a missing trailing backslash is added first, so the deny comparisons see the
        /// path in that form. The path is refused when it equals either combined cloud base path or
        /// SearchDenyPath reports it. A refused entry is replaced by the currently shown path
        /// rather than left in the box.
        /// </summary>
        private async void TextBox_Local_Path_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (!string.IsNullOrEmpty(TextBox_Local_Path.Text) && !TextBox_Local_Path.Text[TextBox_Local_Path.Text.Length - 1].Equals('\\')) TextBox_Local_Path.Text = TextBox_Local_Path.Text + @"\";

                if (!TextBox_Local_Path.Text.Equals(Class_DataCenter.GoogleDrive + Class_DataCenter.CloudBasePath) && !TextBox_Local_Path.Text.Equals(Class_DataCenter.Dropbox + Class_DataCenter.CloudBasePath) && !(Class_DataCenter.SearchDenyPath(TextBox_Local_Path.Text)))
                {
                    await Class_FileTransfer_Transfer.RefreshFileList(true, TextBox_Local_Path.Text);
                }
                else
                {
                    TextBox_Local_Path.Text = Class_DataCenter.ShowPath_Local;
                }
            }
        } 
        /// <summary>
        /// Same input rules as the local path box, applied to the remote pane and ShowPath_Remote.
        /// </summary>
        private async void TextBox_Remote_Path_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (!string.IsNullOrEmpty(TextBox_Remote_Path.Text) && !TextBox_Remote_Path.Text[TextBox_Remote_Path.Text.Length - 1].Equals('\\')) TextBox_Remote_Path.Text = TextBox_Remote_Path.Text + @"\";

                if (!TextBox_Remote_Path.Text.Equals(Class_DataCenter.GoogleDrive + Class_DataCenter.CloudBasePath) && !TextBox_Remote_Path.Text.Equals(Class_DataCenter.Dropbox + Class_DataCenter.CloudBasePath) && !(Class_DataCenter.SearchDenyPath(TextBox_Remote_Path.Text)))
                {
                    await Class_FileTransfer_Transfer.RefreshFileList(false, TextBox_Remote_Path.Text);
                }
                else
                {
                    TextBox_Remote_Path.Text = Class_DataCenter.ShowPath_Remote;
                }
            }
        }
        /// <summary>
        /// NewValue is null when no node is selected any more, and that case is skipped. The cast
        /// expects every tree item to be a TreeViewData.
        /// </summary>
        private async void TreeView_Local_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue != null)
            {
                Class_DataCenter.TreeViewData obj = (Class_DataCenter.TreeViewData)e.NewValue;
                await Class_FileTransfer_Transfer.RefreshFileList(true, obj.FullPath);
            }
        }
        /// <summary>
        /// Remote counterpart, sending the node's FullPath to the remote pane.
        /// </summary>
        private async void TreeView_Remote_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue != null)
            {
                Class_DataCenter.TreeViewData obj = (Class_DataCenter.TreeViewData)e.NewValue;
                await Class_FileTransfer_Transfer.RefreshFileList(false, obj.FullPath);
            }
        }
        /// <summary>
        /// Uploads the local selection. The local mouse-down handler enables this button only above
        /// permission 1 and while the remote pane shows a folder.
        /// </summary>
        private async void Button_LocalToRemote_Click(object sender, RoutedEventArgs e)
        {
            await Class_FileTransfer_Transfer.TransData(Class_DataCenter.TransDirection.LocalToRemote, ListView_Local);
        }
        /// <summary>
        /// Downloads the remote selection. The remote mouse-down handler enables this button only
        /// while the local pane shows a folder.
        /// </summary>
        private async void Button_RemoteToLocal_Click(object sender, RoutedEventArgs e)
        {
            await Class_FileTransfer_Transfer.TransData(Class_DataCenter.TransDirection.RemoteToLocal, ListView_Remote);
        }
        /// <summary>
        /// A drop on the local list counts as a download only when the drag began in the remote
        /// list, as recorded in CurrentListView on mouse down. The drag data is the source ListView
        /// itself, which goes to TransData. Drops without ListView data do nothing.
        /// </summary>
        private async void ListView_Local_Drop(object sender, DragEventArgs e)
        {
            if (Class_DataCenter.CurrentListView.Equals("Remote"))
            {
                if (e.Data.GetDataPresent(typeof(ListView)))
                {
                    ListView lv = (ListView)e.Data.GetData(typeof(ListView));
                    await Class_FileTransfer_Transfer.TransData(Class_DataCenter.TransDirection.RemoteToLocal, lv);
                }
            }
        }
        /// <summary>
        /// Mirror of the local drop: an upload, only when the drag began in the local list.
        /// </summary>
        private async void ListView_Remote_Drop(object sender, DragEventArgs e)
        {
            if (Class_DataCenter.CurrentListView.Equals("Local"))
            {
                if (e.Data.GetDataPresent(typeof(ListView)))
                {
                    ListView lv = (ListView)e.Data.GetData(typeof(ListView));
                    await Class_FileTransfer_Transfer.TransData(Class_DataCenter.TransDirection.LocalToRemote, lv);
                }
            }
        }
        /// <summary>
        /// Renames the one selected local item to a name typed into a dialog. The dialog text
        /// differs for folders and files.
        /// </summary>
        private async void ContextMenu_ReName_Local_Click(object sender, RoutedEventArgs e)
        {
            if (ListView_Local.SelectedIndex > -1 && ListView_Local.SelectedItem != null)
            {
                W_InputBox win = null;
                Class_DataCenter.ListViewData obj = (Class_DataCenter.ListViewData)ListView_Local.SelectedItem;

                // OldPath holds the bare Name, which is what the extension is cut from.
                string OldPath = obj.Name;
                if (obj.IsDirectory) win = new W_InputBox("M_Alert_InputFolderName", "M_Alert_InputFolderDescription"); else win = new W_InputBox("M_Alert_InputFolderName", "M_Alert_InputFileDescription");

                win.ShowDialog();

                if (win.messageBoxResult == MessageBoxResult.OK)
                {
                    string NewPath = "";
                    // Searching back from Length - 2 skips a trailing backslash, so for a folder
                    // "D:\Work\Old\" the head becomes "D:\Work\" and the new folder path ends
                    // without a separator. If no backslash is found, NewPath stays "" and is still
                    // passed to PathRename.
                    int subIndex = obj.FullPath.LastIndexOf('\\', obj.FullPath.Length - 2);
                    if (subIndex > -1)
                    {
                        string NewPath_Head = obj.FullPath.Substring(0, subIndex) + @"\";
                        if (obj.IsDirectory) NewPath = NewPath_Head + win.InputData;
                        else
                        {
                            string Extension = "";
                            int DotIndex = obj.Name.LastIndexOf('.');
                            // Files keep the extension from the last dot of Name. For "a.b.txt",
                            // DotIndex is 3 and the extension is ".txt", so typing "report" gives
                            // head + "report.txt". A name with no dot gets no extension.
                            if (DotIndex > -1) Extension = OldPath.Remove(0, DotIndex);
                            NewPath = string.Format("{0}{1}{2}", NewPath_Head, win.InputData, Extension);
                        }
                    }
                    win = null;
                    await Class_FileTransfer_Transfer.PathRename(true, obj.IsDirectory, obj.FullPath, NewPath);
                }
            }
        }
        /// <summary>
        /// Same path building as the local rename, behind UserPermission 2 or higher, with false
        /// passed so PathRename acts remotely. The remote context menu itself is made visible only
        /// at level 3.
        /// </summary>
        private async void ContextMenu_ReName_Remote_Click(object sender, RoutedEventArgs e)
        {
            //Check Permission
            if (Class_DataCenter.UserPermission >= 2)
            {
                if (ListView_Remote.SelectedIndex > -1 && ListView_Remote.SelectedItem != null)
                {
                    W_InputBox win = null;
                    Class_DataCenter.ListViewData obj = (Class_DataCenter.ListViewData)ListView_Remote.SelectedItem;
                    string OldPath = obj.Name;
                    if (obj.IsDirectory) win = new W_InputBox("M_Alert_InputFolderName", "M_Alert_InputFolderDescription"); else win = new W_InputBox("M_Alert_InputFolderName", "M_Alert_InputFileDescription");

                    win.ShowDialog();

                    if (win.messageBoxResult == MessageBoxResult.OK)
                    {
                        string NewPath = "";
                        int subIndex = obj.FullPath.LastIndexOf('\\', obj.FullPath.Length - 2);
                        if (subIndex > -1)
                        {
                            string NewPath_Head = obj.FullPath.Substring(0, subIndex) + @"\";
                            if (obj.IsDirectory) NewPath = NewPath_Head + win.InputData;
                            else
                            {
                                string Extension = "";
                                int DotIndex = obj.Name.LastIndexOf('.');
                                if (DotIndex > -1) Extension = OldPath.Remove(0, DotIndex);
                                NewPath = string.Format("{0}{1}{2}", NewPath_Head, win.InputData, Extension);
                            }
                        }
                        win = null;
                        await Class_FileTransfer_Transfer.PathRename(false, obj.IsDirectory, obj.FullPath, NewPath);
                    }
                }
            }
        }

        /// <summary>
        /// In the top-level listing, the right-button release is marked handled so it goes no
        /// further. Otherwise the menu is shown only when exactly one item is selected.
        /// </summary>
        private void ListView_Local_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(Class_DataCenter.ShowPath_Local))
            {
                if (ListView_Local.SelectedItems.Count == 1)
                    ContextMenu_Local.Visibility = Visibility.Visible;
                else
                    ContextMenu_Local.Visibility = Visibility.Hidden;
            }
            else
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Same rule as the local list, but the remote menu also needs UserPermission 3.
        /// </summary>
        private void ListView_Remote_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(Class_DataCenter.ShowPath_Remote))
            {
                if (ListView_Remote.SelectedItems.Count == 1 && Class_DataCenter.UserPermission == 3)
                    ContextMenu_Remote.Visibility = Visibility.Visible;
                else
                    ContextMenu_Remote.Visibility = Visibility.Hidden;
            }
            else
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Each press marks this list as the drag source, checks for a double click on a folder,
        /// and then sets the buttons and may start a drag. The upload button and the menu are reset
        /// first and turned back on only under the conditions below.
        /// </summary>
        private async void ListView_Local_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The drop handlers read CurrentListView to decide whether a drop is a transfer and in
            // which direction.
            Class_DataCenter.CurrentListView = "Local";

            Button_LocalToRemote.IsEnabled = false;
            ContextMenu_Local.Visibility = Visibility.Hidden;

            // The row under the pointer is found by hit test instead of SelectedIndex, because in
            // a Preview handler the selection has not yet changed for this press.
            int SelectedIndex = GetCurrentIndex(ListView_Local,e.GetPosition);
            if (SelectedIndex > -1)
            {
                // Home-made double click, sharing Stopwatch_Click and CurrentListView_Index with
                // the remote list. Example: pressing row 4 at 0 ms and again at 150 ms opens the
                // folder. A second press at 250 ms falls through instead, and because the watch is
                // now stopped, the next press counts as a first press again.
                if ((Class_DataCenter.Stopwatch_Click.IsRunning == true) && (SelectedIndex == Class_DataCenter.CurrentListView_Index))
                {
                    Class_DataCenter.Stopwatch_Click.Stop();
                    if ((ListView_Local.SelectedItem != null) && (Class_DataCenter.Stopwatch_Click.ElapsedMilliseconds < 200))
                    {
                        // After the first press selected the row, SelectedItem is that row when
                        // the second press arrives.
                        Class_DataCenter.ListViewData ListView_ListData_Current = (Class_DataCenter.ListViewData)ListView_Local.SelectedItem;
                        if (ListView_ListData_Current.IsDirectory)
                        {
                            // The wait cursor and progress canvas cover the refresh and are reset
                            // after it; return skips the button and drag logic for the old
                            // listing.
                            Mouse.OverrideCursor = Cursors.Wait;
                            Canvas_Process.Visibility = Visibility.Visible;
                            await Class_FileTransfer_Transfer.RefreshFileList(true, ListView_ListData_Current.FullPath);
                            e.Handled = true;
                            Mouse.OverrideCursor = null;
                            Canvas_Process.Visibility = Visibility.Hidden;
                            return;
                        }
                    }
                }
                else
                {
                    Class_DataCenter.CurrentListView_Index = SelectedIndex;
                    Class_DataCenter.Stopwatch_Click.Restart();
                }

                // Buttons and dragging apply only inside a real folder. Delete is enabled for any
                // local row, while upload and drag need UserPermission above 1; upload also needs
                // the remote pane to show a folder.
                if (!Class_DataCenter.ShowPath_Local.Equals(""))
                {
                    //Local不禁用刪除
                    Button_Local_Delete.IsEnabled = true;

                    if (Class_DataCenter.UserPermission > 1)
                    {
                        //Check Remote connect
                        if (!string.IsNullOrEmpty(Class_DataCenter.ShowPath_Remote)) Button_LocalToRemote.IsEnabled = true;

                        // The dictionary serves as a set of the selected rows. A drag starts only
                        // if the pressed row is already selected, so pressing an unselected row
                        // just selects it. DoDragDrop does not return until the drag ends, and it
                        // carries the ListView itself as data.
                        Dictionary<Class_DataCenter.ListViewData, string> SelectedItems = new Dictionary<Class_DataCenter.ListViewData, string>();
                        if (ListView_Local.SelectedItems != null && ListView_Local.SelectedItems.Count > 0)
                        {
                            foreach (Class_DataCenter.ListViewData item in ListView_Local.SelectedItems)
                            {
                                SelectedItems[item] = null;
                            }

                            Class_DataCenter.ListViewData PressedItem = (Class_DataCenter.ListViewData)ListView_Local.Items[SelectedIndex];
                            if (SelectedItems.ContainsKey(PressedItem))
                                DragDrop.DoDragDrop(ListView_Local, ListView_Local, DragDropEffects.Link);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Remote mirror of the local press handler, with these differences: no wait cursor, delete
        /// needs UserPermission 3, and drag and download are not gated by permission.
        /// </summary>
        private async void ListView_Remote_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Class_DataCenter.CurrentListView = "Remote";

            Button_RemoteToLocal.IsEnabled = false;
            int SelectedIndex = GetCurrentIndex(ListView_Remote, e.GetPosition);
            ContextMenu_Remote.Visibility = Visibility.Hidden;

            if (SelectedIndex > -1)
            {

                if ((Class_DataCenter.Stopwatch_Click.IsRunning == true) && (SelectedIndex == Class_DataCenter.CurrentListView_Index))
                {
                    Class_DataCenter.Stopwatch_Click.Stop();
                    if ((ListView_Remote.SelectedItem != null) && (Class_DataCenter.Stopwatch_Click.ElapsedMilliseconds < 200))
                    {
                        Class_DataCenter.ListViewData ListView_ListData_Current = (Class_DataCenter.ListViewData)ListView_Remote.SelectedItem;
                        if (ListView_ListData_Current.IsDirectory)
                        {
                            await Class_FileTransfer_Transfer.RefreshFileList(false, ListView_ListData_Current.FullPath);
                            e.Handled = true;
                            return;
                        }
                    }
                }
                else
                {
                    Class_DataCenter.CurrentListView_Index = SelectedIndex;
                    Class_DataCenter.Stopwatch_Click.Restart();
                }

                if (!Class_DataCenter.ShowPath_Remote.Equals(""))
                {
                    //Remote Permission off/view off
                    if (Class_DataCenter.UserPermission == 3)
                        Button_Remote_Delete.IsEnabled = true;

                    //Check Local connect
                    if (!string.IsNullOrEmpty(Class_DataCenter.ShowPath_Local)) Button_RemoteToLocal.IsEnabled = true;

                    Dictionary<Class_DataCenter.ListViewData, string> SelectedItems = new Dictionary<Class_DataCenter.ListViewData, string>();
                    if (ListView_Remote.SelectedItems != null && ListView_Remote.SelectedItems.Count > 0)
                    {
                        foreach (Class_DataCenter.ListViewData item in ListView_Remote.SelectedItems)
                        {
                            SelectedItems[item] = null;
                        }

                        Class_DataCenter.ListViewData PressedItem = (Class_DataCenter.ListViewData)ListView_Remote.Items[SelectedIndex];
                        if (SelectedItems.ContainsKey(PressedItem))
                            DragDrop.DoDragDrop(ListView_Remote, ListView_Remote, DragDropEffects.Link);
                    }
                }
            }
        }
        /// <summary>
        /// Returns null while containers are still being generated. ContainerFromIndex also gives
        /// null for rows without a realized container, and callers treat null as not under the
        /// pointer.
        /// </summary>
        private ListViewItem GetListViewItem(ListView In_ListView, int index)
        {
            if (In_ListView.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                return null;

            return In_ListView.ItemContainerGenerator.ContainerFromIndex(index) as ListViewItem;
        }
        /// <summary>
        /// Scans every row in order and returns the first whose container holds the pointer, or -1
        /// for blank space or when no containers exist. The cost grows with the item count on every
        /// press.
        /// </summary>
        private int GetCurrentIndex(ListView In_ListView, GetPositionDelegate getPosition)
        {
            int CurrentIndex = -1;
            for (int i = 0; i < In_ListView.Items.Count; ++i)
            {
                ListViewItem item = GetListViewItem(In_ListView, i);
                if (IsMouseOverTarget(item, getPosition))
                {
                    CurrentIndex = i;
                    break;
                }
            }
            return CurrentIndex;
        }
        /// <summary>
        /// GetDescendantBounds gives the target's extent in its own coordinates, and getPosition
        /// asks for the pointer relative to the same target, so both values are in one coordinate
        /// space. A null target counts as not hit.
        /// </summary>
        private bool IsMouseOverTarget(Visual target, GetPositionDelegate getPosition)
        {
            if (target != null)
            {
                Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
                Point mousePos = getPosition((IInputElement)target);
                return bounds.Contains(mousePos);
            }
            return false;
        }
    }
}
