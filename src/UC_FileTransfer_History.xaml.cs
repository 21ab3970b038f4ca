/*
 * Lists transfer history records read through Class_SQLite as one row control each, then pads the
 * list to seven rows. It also supports select-all and deleting the checked rows. The select-all
 * handlers and the row controls share flags in Class_DataCenter. A row sets Filter_ItemCheck when
 * it is toggled while Filter_AllCheck is false. A select-all event that finds Filter_ItemCheck set
 * marks itself handled, clears the flag and does nothing else. Select-all sets Filter_AllCheck
 * before it toggles each row, so those toggles do not raise Filter_ItemCheck.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SylaZo
{
    public partial class UC_FileTransfer_History : UserControl
    {
        public UC_FileTransfer_History()
        {
            InitializeComponent();
        }

        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            await Load_HistoryDB();
        }

        /// <summary>
        /// Hides the parent page's sub-page canvas and clears its children, which removes this
        /// control from it.
        /// </summary>
        private void Button_CloseHistory_Click(object sender, RoutedEventArgs e)
        {
            Class_DataCenter.UC_FileTransfer_Transfer.Canvas_SubPage.Visibility = Visibility.Hidden;
            Class_DataCenter.UC_FileTransfer_Transfer.Canvas_SubPage.Children.Clear();
        }

        /// <summary>
        /// Deletes the checked rows one at a time, awaiting each by its ID, then rebuilds the whole
        /// list from the database.
        /// </summary>
        private async void Button_DeleteHistory_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            foreach (UIElement t in StackPanel_History.Children)
            {
                // IsChecked is a bool?, so the == true test also excludes null. Filler rows have a
                // hidden checkbox and ID -1, and select-all skips them.
                if (t is UC_FileTransfer_History_Item && (t as UC_FileTransfer_History_Item).CheckBox_Item.IsChecked == true)
                {
                    await Class_SQLite.DeleteSQliteData_HistoryDB((t as UC_FileTransfer_History_Item).ID);
                }
            }
            await Load_HistoryDB();
            // Load_HistoryDB has already cleared this box, so this line normally changes nothing.
            CheckBox_All.IsChecked = false;

            Mouse.OverrideCursor = null;
        }

        private void CheckBox_All_Checked(object sender, RoutedEventArgs e)
        {
            if (Class_DataCenter.Filter_ItemCheck)
            {
                e.Handled = true;
                Class_DataCenter.Filter_ItemCheck = false;
            }
            else
            {
                Mouse.OverrideCursor = Cursors.Wait;

                int Checks = 0;

                foreach (UIElement t in StackPanel_History.Children)
                {
                    // ID > -1 limits this to rows loaded from the database and leaves the blank
                    // filler rows out.
                    if (t is UC_FileTransfer_History_Item && (t as UC_FileTransfer_History_Item).ID > -1)
                    {
                        #region Checked Item counts over 0
                        Checks++;
                        #endregion

                        #region Set CheckBox Checked
                        if ((t as UC_FileTransfer_History_Item).CheckBox_Item.IsChecked == false)
                        {
                            Class_DataCenter.Filter_AllCheck = true;
                            (t as UC_FileTransfer_History_Item).CheckBox_Item.IsChecked = true;
                        }
                        #endregion
                    }
                }

                // Checks counts every real row, not only the newly checked ones, so the delete
                // button is enabled even when all rows were already checked. With zero real rows
                // it keeps its current state.
                if (Checks > 0) Button_DeleteHistory.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }

        private void CheckBox_All_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Class_DataCenter.Filter_ItemCheck)
            {
                e.Handled = true;
                Class_DataCenter.Filter_ItemCheck = false;
            }
            else
            {
                Mouse.OverrideCursor = Cursors.Wait;
                foreach (UIElement t in StackPanel_History.Children)
                {
                    if (t is UC_FileTransfer_History_Item && (t as UC_FileTransfer_History_Item).ID > -1)
                    {
                        if ((t as UC_FileTransfer_History_Item).CheckBox_Item.IsChecked == true)
                        {
                            Class_DataCenter.Filter_AllCheck = true;
                            (t as UC_FileTransfer_History_Item).CheckBox_Item.IsChecked = false;
                        }
                    }
                }

                // The delete button is disabled whenever select-all is cleared by the user,
                // whatever the rows' previous state.
                Button_DeleteHistory.IsEnabled = false;
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Clearing CheckBox_All first may raise its Unchecked handler while the old rows are still
        /// present. The method always returns true; a missing database file simply leaves only
        /// filler rows.
        /// </summary>
        internal async Task<bool> Load_HistoryDB()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            CheckBox_All.IsChecked = false;
            Class_DataCenter.CheckItemCounts = 0;
            StackPanel_History.Children.Clear();

            if (File.Exists(Class_DataCenter.HistoryDB))
            {
                List<Class_DataCenter.HistoryData> HistoryDB = await Class_SQLite.ReadSQliteData_HistoryDB();

                foreach (Class_DataCenter.HistoryData h in HistoryDB)
                {
                    UC_FileTransfer_History_Item UC_HI = new UC_FileTransfer_History_Item();
                    UC_HI.ID = h.ID;
                    UC_HI.Label_Server.Content = h.Server;
                    UC_HI.Label_FileInfo.Content = h.FileInfo;
                    UC_HI.Label_DateTime.Content = h.Datetime;
                    // Only these four status strings are translated; any other status leaves the
                    // label as the markup sets it.
                    if ("Upload Completed".Equals(h.Status)) UC_HI.Label_Status.Content = Class_DataCenter.LoadMultiLang("T_History_UploadCompleted");
                    else if ("Upload Failed".Equals(h.Status)) UC_HI.Label_Status.Content = Class_DataCenter.LoadMultiLang("T_History_UploadFailed");
                    else if ("Download Completed".Equals(h.Status)) UC_HI.Label_Status.Content = Class_DataCenter.LoadMultiLang("T_History_DownloadCompleted");
                    else if ("Download Failed".Equals(h.Status)) UC_HI.Label_Status.Content = Class_DataCenter.LoadMultiLang("T_History_DownloadFailed");
                    StackPanel_History.Children.Add(UC_HI);

                    Class_APP.Do();
                }

                // HasDataCounts is updated only when the database file exists, so without the file
                // it keeps its previous value.
                Class_DataCenter.HasDataCounts = StackPanel_History.Children.Count;
            }

            // At this point the panel holds only database rows, so select-all is enabled exactly
            // when at least one real record exists.
            if (StackPanel_History.Children.Count > 0)
                CheckBox_All.IsEnabled = true;
            else
                CheckBox_All.IsEnabled = false;

            // Pads the list to seven rows. For example, 2 records get 5 fillers with ID -1 and a
            // hidden checkbox, while 9 records get none.
            for (int i = StackPanel_History.Children.Count; i < 7; i++)
            {
                UC_FileTransfer_History_Item UC_HI = new UC_FileTransfer_History_Item();
                UC_HI.CheckBox_Item.Visibility = Visibility.Hidden;
                StackPanel_History.Children.Add(UC_HI);
            }

            Mouse.OverrideCursor = null;

            return true;
        }
    }
}
