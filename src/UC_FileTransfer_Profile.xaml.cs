/*
 * Shows the stored user profiles as a list of item rows and lets the user add an account or change
 * an existing one's password and permission. LoadProfileDB rebuilds the list from the profile
 * database and pads it with blank rows. The new-account button and the EditItem setter put one
 * row, picked by EditIndex, into edit mode. Apply then writes an INSERT or UPDATE through
 * Class_SQLite and reloads the list. The three fields carry the edit state between these handlers,
 * and every reload resets EditIndex and the footer buttons.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static SylaZo.Class_DataCenter;
using static System.Net.Mime.MediaTypeNames;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using Cursors = System.Windows.Input.Cursors;
using Grid = System.Windows.Controls.Grid;
using Image = System.Windows.Controls.Image;
using Label = System.Windows.Controls.Label;
using Orientation = System.Windows.Controls.Orientation;
using Panel = System.Windows.Controls.Panel;
using RadioButton = System.Windows.Controls.RadioButton;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace SylaZo
{
    /// <summary>
    /// UC_FileTransfer_Profile.xaml 的互動邏輯
    /// </summary>
    public partial class UC_FileTransfer_Profile : UserControl
    {
        /// <summary>
        /// Position in StackPanel_Profile of the row being edited; -1 means no row is in edit mode.
        /// LoadProfileDB resets it, and the apply and edit paths use it to index Children directly.
        /// </summary>
        internal int EditIndex = -1;
        /// <summary>
        /// Number of rows that came from the database, not counting blank padding rows. It marks
        /// where the first free slot starts and limits the duplicate-name search.
        /// </summary>
        private int ProfileCounts = 0;
        /// <summary>
        /// Picks the Apply branch: true inserts a new account, false updates the row at EditIndex.
        /// </summary>
        private bool NewAccount = false;
        public UC_FileTransfer_Profile()
        {
            InitializeComponent();
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            // Hides the host's sub-page canvas and removes its children, which takes this control
            // off screen.
            Class_DataCenter.UC_FileTransfer_Transfer.Canvas_SubPage.Visibility = Visibility.Hidden;
            Class_DataCenter.UC_FileTransfer_Transfer.Canvas_SubPage.Children.Clear();
        }

        private void ScrollViewer_Parent_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {

        }

        /// <summary>
        /// Rebuilds the whole list, so it discards any unsaved edits and resets the footer to show
        /// only the new-account button. It always returns true, and awaiting it lets callers
        /// continue once the rows exist.
        /// </summary>
        internal async Task<bool> LoadProfileDB()
        {
            // Shows the wait cursor for the duration of the database read and is cleared before
            // returning.
            Mouse.OverrideCursor = Cursors.Wait;
            EditIndex = -1;
            Button_New_Account.Visibility = Visibility.Visible;
            Button_Cancel.Visibility = Visibility.Hidden;
            Button_Apply.Visibility = Visibility.Hidden;
            StackPanel_Profile.Children.Clear();
            // When the database file is missing, no data rows are added and the list holds only
            // padding rows.
            if (System.IO.File.Exists(ProfileDB))
            {
                List<ProfileData> ItemList = await Class_SQLite.ReadSQliteData_ProfileDB();
                int Index = 0;
                foreach (var Item in ItemList)
                {
                    UC_FileTransfer_Profile_Item ProfileItem = new UC_FileTransfer_Profile_Item();
                    // Index matches the row's position among the children, so EditIndex can be
                    // used both to compare against Index and to index Children.
                    ProfileItem.Index = Index;
                    ProfileItem.Label_ID.Content = Item.Username;
                    ProfileItem.TextBox_ID.Text = Item.Username;
                    ProfileItem.TextBox_PW.Text = Item.Password;
                    // Both password boxes start with the stored password, so applying without
                    // retyping passes the match check.
                    ProfileItem.TextBox_DPW.Text = Item.Password;
                    // Permission is stored 1-based and the combo box is 0-based; a stored 2
                    // selects item 1. Apply adds 1 back when saving.
                    ProfileItem.ComboBox_Permission.SelectedIndex = Item.Permission - 1;
                    // The read-only label copies the combo box's displayed text for the chosen
                    // permission.
                    ProfileItem.Label_Perminnion.Content = ProfileItem.ComboBox_Permission.SelectionBoxItem.ToString();
                    // The tag records the account's enabled state as the text "Enable" or
                    // "Disable". Apply reads it back so an update keeps the current state.
                    ProfileItem.Button_Switch.Tag = (Item.Enable == 1)? "Enable" : "Disable";
                    StackPanel_Profile.Children.Add(ProfileItem);
                    Index++;
                }
            }
            // Taken before padding, so it counts only database rows.
            ProfileCounts = StackPanel_Profile.Children.Count;
            // Pads the list to at least seven rows. For example, three accounts get four blank
            // rows, at indexes 3 to 6.
            for (int i = StackPanel_Profile.Children.Count; i < 7; i++)
            {
                UC_FileTransfer_Profile_Item ProfileItem = new UC_FileTransfer_Profile_Item();
                // Blank rows hide the password mask text and all action buttons, so they show as
                // empty slots that cannot be edited or deleted.
                ProfileItem.Label_PasswordStr1.Visibility = Visibility.Hidden;
                ProfileItem.Label_PasswordStr1.Content = "";
                ProfileItem.Label_PasswordStr2.Visibility = Visibility.Hidden;
                ProfileItem.Label_PasswordStr2.Content = "";
                ProfileItem.Button_Delete.Visibility = Visibility.Hidden;
                ProfileItem.Button_Switch.Visibility = Visibility.Hidden;
                ProfileItem.Button_Edit.Visibility = Visibility.Hidden;
                StackPanel_Profile.Children.Add(ProfileItem);
            }
            Mouse.OverrideCursor = null;
            return true;
        }

        /// <summary>
        /// Write-only. Assigning true switches the row at EditIndex to edit mode; assigning false
        /// changes nothing. EditIndex must already point at a row, otherwise the setter does
        /// nothing.
        /// </summary>
        internal bool EditItem
        {
            set 
             {
                if (EditIndex > -1)
                {
                    if (StackPanel_Profile.Children[EditIndex] != null)
                    {
                        if (value)
                        {
                            // During an edit only Apply is offered; the new-account and cancel
                            // buttons are hidden.
                            Button_New_Account.Visibility = Visibility.Hidden;
                            Button_Cancel.Visibility = Visibility.Hidden;
                            Button_Apply.Visibility = Visibility.Visible;
                            foreach (var item in StackPanel_Profile.Children)
                            {
                                if (item is UC_FileTransfer_Profile_Item)
                                {
                                    UC_FileTransfer_Profile_Item tmp = item as UC_FileTransfer_Profile_Item;
                                    if (tmp.Index == EditIndex)
                                    {
                                        tmp.Grid_Main.Background = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/Images/FileTransfer/Profile/item_edited.png")));
                                        // The user name stays a read-only label, so an edit cannot
                                        // change it. Apply uses TextBox_ID as the UPDATE key, and
                                        // that box still holds the loaded name.
                                        tmp.Label_ID.Visibility = Visibility.Visible;
                                        tmp.TextBox_ID.Visibility = Visibility.Collapsed;
                                        tmp.Label_PasswordStr1.Visibility = Visibility.Collapsed;
                                        tmp.TextBox_PW.Visibility = Visibility.Visible;
                                        tmp.Label_PasswordStr2.Visibility = Visibility.Collapsed;
                                        tmp.TextBox_DPW.Visibility = Visibility.Visible;
                                        tmp.Label_Perminnion.Visibility = Visibility.Collapsed;
                                        tmp.ComboBox_Permission.Visibility = Visibility.Visible;
                                        tmp.Button_Delete.Visibility = Visibility.Hidden;
                                        tmp.Button_Switch.Visibility = Visibility.Hidden;
                                        tmp.Button_Edit.Visibility = Visibility.Hidden;
                                    }
                                    else
                                    {
                                        // Rows other than the edited one are greyed out, so no
                                        // second edit, delete or toggle can start.
                                        tmp.Label_ID.IsEnabled = false;
                                        tmp.Label_PasswordStr1.IsEnabled = false;
                                        tmp.Label_PasswordStr2.IsEnabled = false;
                                        tmp.Label_Perminnion.IsEnabled = false;
                                        tmp.Button_Delete.IsEnabled = false;
                                        tmp.Button_Switch.IsEnabled = false;
                                        tmp.Button_Edit.IsEnabled = false;
                                    }
                                }
                            }
                        }
                    }
                }                         
            }       
        }

        /// <summary>
        /// Starts adding an account in the first slot after the database rows. The 100 limit is
        /// checked against ProfileCounts before anything changes.
        /// </summary>
        private void Button_New_Account_Click(object sender, RoutedEventArgs e)
        {
            // Both flags are set before the limit check, so when the limit is reached they stay
            // set until the next reload or Cancel.
            NewAccount = true;
            EditIndex = ProfileCounts;
            if (ProfileCounts < 100)
            {
                UC_FileTransfer_Profile_Item ProfileItem = null;
                // First puts every row in display mode and disables it, including padding rows and
                // any row left in edit mode. Only the target row is then re-enabled for input.
                foreach (var item in StackPanel_Profile.Children)
                {
                    if (item is UC_FileTransfer_Profile_Item)
                    {
                        ProfileItem = item as UC_FileTransfer_Profile_Item;
                        if (ProfileItem != null)
                        {
                            ProfileItem.TextBox_ID.Visibility = Visibility.Collapsed;
                            ProfileItem.Label_ID.Visibility = Visibility.Visible;
                            ProfileItem.Label_ID.IsEnabled = false;
                            ProfileItem.TextBox_PW.Visibility = Visibility.Collapsed;
                            ProfileItem.Label_PasswordStr1.Visibility = Visibility.Visible;
                            ProfileItem.Label_PasswordStr1.IsEnabled = false;
                            ProfileItem.TextBox_DPW.Visibility = Visibility.Collapsed;
                            ProfileItem.Label_PasswordStr2.Visibility = Visibility.Visible;
                            ProfileItem.Label_PasswordStr2.IsEnabled = false;
                            ProfileItem.Label_Perminnion.IsEnabled = false;
                            ProfileItem.Button_Delete.IsEnabled = false;
                            ProfileItem.Button_Switch.IsEnabled = false;
                            ProfileItem.Button_Edit.IsEnabled = false;
                            ProfileItem.Grid_Main_Background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/FileTransfer/Profile/item_normal.png"));

                        }
                    }
                }
                // With fewer than seven accounts, the target slot is an existing padding row. For
                // example, ProfileCounts 3 reuses row 3. With seven or more, there is no free row,
                // so a new one is appended.
                if (ProfileCounts < 7)
                {
                    ProfileItem = StackPanel_Profile.Children[EditIndex] as UC_FileTransfer_Profile_Item;
                    if (ProfileItem != null)
                    {
                        ProfileItem.Grid_Main_Background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/FileTransfer/Profile/item_edited.png"));
                        ProfileItem.TextBox_ID.Visibility = Visibility.Visible;
                        ProfileItem.Label_ID.Visibility = Visibility.Collapsed;
                        ProfileItem.TextBox_PW.Visibility = Visibility.Visible;
                        ProfileItem.Label_PasswordStr1.Visibility = Visibility.Collapsed;
                        ProfileItem.TextBox_DPW.Visibility = Visibility.Visible;
                        ProfileItem.Label_PasswordStr2.Visibility = Visibility.Collapsed;
                        // New accounts default to the first permission, which is saved as 1.
                        ProfileItem.ComboBox_Permission.SelectedIndex = 0;
                        ProfileItem.ComboBox_Permission.Visibility = Visibility.Visible;
                        ProfileItem.Label_Perminnion.Visibility = Visibility.Collapsed;
                        ProfileItem.Button_Delete.Visibility = Visibility.Hidden;
                        ProfileItem.Button_Switch.Visibility = Visibility.Hidden;
                        ProfileItem.Button_Edit.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    ProfileItem = new UC_FileTransfer_Profile_Item();
                    ProfileItem.Grid_Main_Background.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Images/FileTransfer/Profile/item_edited.png"));
                    ProfileItem.TextBox_ID.Visibility = Visibility.Visible;
                    ProfileItem.Label_ID.Visibility = Visibility.Collapsed;
                    ProfileItem.TextBox_PW.Visibility = Visibility.Visible;
                    ProfileItem.Label_PasswordStr1.Visibility = Visibility.Collapsed;
                    ProfileItem.TextBox_DPW.Visibility = Visibility.Visible;
                    ProfileItem.Label_PasswordStr2.Visibility = Visibility.Collapsed;
                    ProfileItem.ComboBox_Permission.SelectedIndex = 0;
                    ProfileItem.ComboBox_Permission.Visibility = Visibility.Visible;
                    ProfileItem.Label_Perminnion.Visibility = Visibility.Collapsed;
                    ProfileItem.Button_Delete.Visibility = Visibility.Hidden;
                    ProfileItem.Button_Switch.Visibility = Visibility.Hidden;
                    ProfileItem.Button_Edit.Visibility = Visibility.Hidden;
                    // The appended row sits at index ProfileCounts, which matches EditIndex, so
                    // Apply finds it by that position.
                    StackPanel_Profile.Children.Add(ProfileItem);
                    // Brings the appended row into view, since it lies past the visible rows.
                    ScrollViewer_Parent.ScrollToEnd();
                }
                Button_New_Account.Visibility = Visibility.Hidden;
                Button_Cancel.Visibility = Visibility.Visible;
                Button_Apply.Visibility = Visibility.Visible;
            }
            else
            {
                new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_FileTransfer_MaxUser", "", "M_Msgbox_OK", "").ShowDialog();
            }
        }

        /// <summary>
        /// Drops the pending insert or edit by reloading from the database, which restores all rows
        /// and buttons.
        /// </summary>
        private async void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            NewAccount = false;
            await LoadProfileDB();
        }

        private async void Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            if (NewAccount == true) /// 新增帳號
            {
                UC_FileTransfer_Profile_Item ProfileItem = StackPanel_Profile.Children[EditIndex] as UC_FileTransfer_Profile_Item;

                // An empty user name only shows a message and leaves the row in edit mode, so the
                // user can correct it.
                if (string.IsNullOrEmpty(ProfileItem.TextBox_ID.Text))
                {
                    new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_Login_InputData", "", "M_Msgbox_OK", "").ShowDialog();
                }
                else
                {
                    bool FindSamePreset = false;
                    // The duplicate search covers only database rows, not padding rows or the new
                    // row itself. It uses an exact, case-sensitive comparison of the entered name.
                    for (int i = 0; i < ProfileCounts; i++) 
                    {
                        if ((StackPanel_Profile.Children[i] as UC_FileTransfer_Profile_Item).TextBox_ID.Text.Equals(ProfileItem.TextBox_ID.Text))
                        {
                            FindSamePreset = true;
                            new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_Error_UserExist", "", "M_Msgbox_OK", "").ShowDialog();
                            break;
                        }
                    }
                    if (!FindSamePreset)
                    {
                        // The password must be non-empty and identical in both boxes. Otherwise a
                        // message is shown and the row stays in edit mode.
                        if (!string.IsNullOrEmpty(ProfileItem.TextBox_PW.Text) && ProfileItem.TextBox_PW.Text.Equals(ProfileItem.TextBox_DPW.Text))
                        {
                            // Quotes in the name and password are doubled so they stay inside the
                            // SQL string literals; O'Neil becomes 'O''Neil'. New accounts are
                            // always stored as enabled.
                            string SQLiteQuery = string.Format("INSERT INTO Profile('Username','Password','Permission','Enable') VALUES ('{0}','{1}','{2}','1');",
                                ProfileItem.TextBox_ID.Text.Replace("'", "''"), ProfileItem.TextBox_PW.Text.Replace("'", "''"), ProfileItem.ComboBox_Permission.SelectedIndex + 1);
                            bool ExecuteResult = await Class_SQLite.ExecuteSQliteData_ProfileDB(SQLiteQuery);
                            NewAccount = false;
                            // Reloading turns the new account into an ordinary row and raises
                            // ProfileCounts to include it.
                            await LoadProfileDB();
                        }
                        else
                        {
                            new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_Alert_PasswordNotMatch", "", "M_Msgbox_OK", "").ShowDialog();
                        }
                    }
                }
            }
            else /// 修改密碼
            {
                // Changes to an existing account are confirmed first. Answering No reloads the
                // list and throws the edits away.
                W_Msgbox msg = new W_Msgbox(W_Msgbox.Enum_MsgBoxType.YesNo, "M_Alert_UserModify", "M_Msgbox_Yes", "", "M_Msgbox_No");
                msg.ShowDialog();
                if (msg.messageBoxResult == MessageBoxResult.Yes)
                {
                    UC_FileTransfer_Profile_Item ProfileItem = StackPanel_Profile.Children[EditIndex] as UC_FileTransfer_Profile_Item;
                    if (!string.IsNullOrEmpty(ProfileItem.TextBox_PW.Text) && ProfileItem.TextBox_PW.Text.Equals(ProfileItem.TextBox_DPW.Text))
                    {
                        string SQLiteQuery = "";
                        // Only the password and permission change; the Enable column is written
                        // back from the row's tag so the account's state is kept.
                        if (ProfileItem.Button_Switch.Tag.ToString().Equals("Enable"))
                            SQLiteQuery = string.Format("UPDATE Profile SET Password='{0}', Permission={1}, Enable=1 WHERE Username='{2}';",
                                ProfileItem.TextBox_PW.Text.Replace("'", "''"), ProfileItem.ComboBox_Permission.SelectedIndex + 1, ProfileItem.TextBox_ID.Text.Replace("'", "''"));
                        else
                            SQLiteQuery = string.Format("UPDATE Profile SET Password='{0}', Permission={1}, Enable=0 WHERE Username='{2}';",
                                ProfileItem.TextBox_PW.Text.Replace("'", "''"), ProfileItem.ComboBox_Permission.SelectedIndex + 1, ProfileItem.TextBox_ID.Text.Replace("'", "''"));
                        bool ExecuteResult = await Class_SQLite.ExecuteSQliteData_ProfileDB(SQLiteQuery);
                        await LoadProfileDB();
                    }
                    else
                    {
                        new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_Alert_PasswordNotMatch", "", "M_Msgbox_OK", "").ShowDialog();
                    }
                }
                else
                {
                    await LoadProfileDB();
                }
                msg.Close();
            }
        }
    }
}
