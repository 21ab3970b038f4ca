using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace SylaZo
{
    /// <summary>
    /// Lists, changes and transfers the files of the local and the remote computer through the
    /// service, and shows the result on UC_FileTransfer_Transfer. Local is true for this
    /// computer, false for the remote one.
    /// </summary>
    public static class Class_FileTransfer_Transfer
    {
        /// <summary>
        /// Asks the service for a folder's listing, "" for the home view, and shows it. The alert
        /// box of the work that ends with this refresh, such as a remote delete, is hidden.
        /// </summary>
        internal static async Task<bool> RefreshFileList(bool Local, string Path = "")
        {
            string FileList = await Class_WebClient.GetPathFileList(Local, Path);
            Class_DataCenter.ShowAlertBox();
            return Parse_FileList(Local, true, FileList);
        }

        /// <summary>
        /// Shows a listing on one side: the entries in the ListView, the folders from the drive
        /// down to the shown one in the TreeView, the folder in the path box and in ShowPath_*.
        /// An empty or denied listing keeps the folder shown before and puts it back in the path
        /// box. ResetButtons disables that side's delete and transfer buttons, which follow the
        /// selection that the new listing clears.
        /// </summary>
        internal static bool Parse_FileList(bool Local, bool ResetButtons, string FileList)
        {
            UC_FileTransfer_Transfer Page = Class_DataCenter.UC_FileTransfer_Transfer;
            ListView List = Local ? Page.ListView_Local : Page.ListView_Remote;
            TreeView Tree = Local ? Page.TreeView_Local : Page.TreeView_Remote;
            TextBox PathBox = Local ? Page.TextBox_Local_Path : Page.TextBox_Remote_Path;

            if (string.IsNullOrEmpty(FileList) || FileList.Equals("Deny"))
            {
                PathBox.Text = Local ? Class_DataCenter.ShowPath_Local : Class_DataCenter.ShowPath_Remote;
                return false;
            }

            // The first line is the folder listed; each other line is "D|Name|FullPath" for a
            // folder or "F|Name|FullPath" for a file.
            string[] Lines = FileList.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            string ShowPath = Lines[0];
            List.Items.Clear();
            foreach (string Line in Lines.Skip(1))
            {
                string[] Entry = Line.Split('|');
                if (Entry.Length == 3)
                    List.Items.Add(new Class_DataCenter.ListViewData() { IsDirectory = Entry[0].Equals("D"), Name = Entry[1], FullPath = Entry[2] });
            }

            Tree.Items.Clear();
            string[] Folders = ShowPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            string FolderPath = "";
            for (int i = 0; i < Folders.Length; i++)
            {
                FolderPath = FolderPath + Folders[i] + "\\";
                // The drive is shown as "C:\", the folders under it by name.
                Tree.Items.Add(new Class_DataCenter.TreeViewData() { Name = (i == 0) ? FolderPath : Folders[i], FullPath = FolderPath });
            }

            PathBox.Text = ShowPath;
            if (Local)
                Class_DataCenter.ShowPath_Local = ShowPath;
            else
                Class_DataCenter.ShowPath_Remote = ShowPath;

            if (ResetButtons)
            {
                (Local ? Page.Button_Local_Delete : Page.Button_Remote_Delete).IsEnabled = false;
                (Local ? Page.Button_LocalToRemote : Page.Button_RemoteToLocal).IsEnabled = false;
            }
            return true;
        }

        /// <summary>
        /// Makes a folder; a "Deny" from the service is shown in a box. The side is listed again.
        /// </summary>
        internal static async Task<bool> AddNewFolder(bool Local, string Path)
        {
            return await ShowResult(Local, await Class_WebClient.AddNewFolder(Local, Path));
        }

        /// <summary>
        /// Renames a file or folder; a "Deny" from the service is shown in a box. The side is
        /// listed again.
        /// </summary>
        internal static async Task<bool> PathRename(bool Local, bool IsDirectory, string OldPath, string NewPath)
        {
            return await ShowResult(Local, await Class_WebClient.PathRename(Local, IsDirectory, OldPath, NewPath));
        }

        private static async Task<bool> ShowResult(bool Local, string Result)
        {
            if (Result.Equals("Deny"))
                new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_FileTransfer_Deny", "", "M_Msgbox_OK").ShowDialog();
            await RefreshFileList(Local, Local ? Class_DataCenter.ShowPath_Local : Class_DataCenter.ShowPath_Remote);
            return Result.Equals("True");
        }

        /// <summary>
        /// Sends every selected item of the list to the folder shown on the other side. The alert
        /// box shows the progress, and its button clears Transmission, which stops the run before
        /// the next item. Each item leaves a row in the history; a "Deny" ends the run with a box.
        /// </summary>
        internal static async Task<bool> TransData(Class_DataCenter.TransDirection Direction, ListView In_ListView)
        {
            bool Upload = Direction == Class_DataCenter.TransDirection.LocalToRemote;
            string TargetPath = Upload ? Class_DataCenter.ShowPath_Remote : Class_DataCenter.ShowPath_Local;
            List<Class_DataCenter.ListViewData> Items = In_ListView.SelectedItems.Cast<Class_DataCenter.ListViewData>().ToList();
            if (string.IsNullOrEmpty(TargetPath) || Items.Count == 0)
                return false;

            if (await Class_SQLite.CheckSQlite_HistoryDB() == false) await Class_SQLite.CreateSQlite_HistoryDB();
            string Server = Convert.ToString(Class_DataCenter.UC_FileTransfer_Transfer.ComboBox_RemoteComputer.SelectedValue);
            string Caption = Class_DataCenter.LoadMultiLang(Upload ? "M_FileUploading" : "M_FileDownloading");
            string ButtonText = Class_DataCenter.LoadMultiLang("T_Cancel");

            Class_DataCenter.Transmission = true;
            for (int i = 0; i < Items.Count && Class_DataCenter.Transmission; i++)
            {
                Class_DataCenter.ShowAlertBox(Caption, Items[i].Name, i * 100 / Items.Count, ButtonText);
                string Result = Upload ? await Class_WebClient.Upload(Items[i].FullPath, TargetPath) : await Class_WebClient.Download(Items[i].FullPath, TargetPath);
                string Status = (Upload ? "Upload " : "Download ") + (Result.Equals("True") ? "Completed" : "Failed");
                await Class_SQLite.InsertSQliteData_HistoryDB(Server, Items[i].Name, Status);
                if (Result.Equals("Deny"))
                {
                    Class_DataCenter.ShowAlertBox();
                    new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_FileTransfer_Deny", "", "M_Msgbox_OK").ShowDialog();
                    break;
                }
            }
            Class_DataCenter.Transmission = false;
            Class_DataCenter.ShowAlertBox();

            await Class_SQLite.CompactSQliteData_HistoryDB();
            await RefreshFileList(!Upload, TargetPath);
            return true;
        }
    }
}
