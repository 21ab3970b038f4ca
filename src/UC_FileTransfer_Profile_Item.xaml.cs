/*
 * Backs one row in the file-transfer profile list. Whoever creates the row sets Index to tie it to
 * a slot in the shared profile control held by Class_DataCenter. The edit button hands that slot
 * to the control, and the switch button flips the Enable column for the row's username in the
 * profile database. Deleting asks for confirmation, removes that profile and reloads the whole
 * list.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SylaZo
{
    /// <summary>
    /// Interaction logic for UC_FileTransfer_Profile_Item.xaml
    /// </summary>
    public partial class UC_FileTransfer_Profile_Item : UserControl
    {
        /// <summary>
        /// -1 means the row has no slot yet, and in that state the edit button does nothing.
        /// </summary>
        internal int Index = -1;
        public UC_FileTransfer_Profile_Item()
        {
            InitializeComponent();
        }

        private void Button_Edit_Click(object sender, RoutedEventArgs e)
        {
            if (Index > -1)
            {
                // Passes this row to the shared profile control: the index says which entry, and
                // the flag asks for it to be edited.
                Class_DataCenter.UC_FileTransfer_profile.EditIndex = Index;
                Class_DataCenter.UC_FileTransfer_profile.EditItem = true;
            }
        }

        private async void Button_Switch_Click(object sender, RoutedEventArgs e)
        {
            string SQliteSTR = "";

            // Tag holds the current state. "Enable" writes Enable=0 and flips the tag to
            // "Disable"; any other tag writes Enable=1. Single quotes in the username are doubled,
            // so O'Neil becomes O''Neil inside the SQL literal.
            if (Button_Switch.Tag.ToString().Equals("Enable"))
            {
                Button_Switch.Tag = "Disable";
                SQliteSTR = string.Format("UPDATE Profile SET Enable=0 WHERE Username='{0}';", TextBox_ID.Text.Replace("'", "''"));
            }
            else
            {
                Button_Switch.Tag = "Enable";
                SQliteSTR = string.Format("UPDATE Profile SET Enable=1 WHERE Username='{0}';", TextBox_ID.Text.Replace("'", "''"));
            }

            if (!string.IsNullOrEmpty(SQliteSTR))
                await Class_SQLite.ExecuteSQliteData_ProfileDB(SQliteSTR);
        }

        private async void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            // Modal Yes/No prompt. Only Yes deletes and reloads, and the box is closed on both
            // answers once ShowDialog returns.
            W_Msgbox msgbox = new W_Msgbox(W_Msgbox.Enum_MsgBoxType.YesNo, "M_Alert_DeleteUser", "M_Msgbox_Yes", "", "M_Msgbox_No");
            msgbox.ShowDialog();

            if (msgbox.messageBoxResult == MessageBoxResult.Yes)
            {
                await Class_SQLite.DeleteSQliteData_ProfileDB(TextBox_ID.Text);
                await Class_DataCenter.UC_FileTransfer_profile.LoadProfileDB();
            }

            msgbox.Close();
        }
    }
}
