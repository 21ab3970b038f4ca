/*
 * One history row. Checking or unchecking it swaps the background image, sets ChangeCheckItem to 1
 * or -1, and sets Filter_ItemCheck unless select-all is driving the change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SylaZo
{
    public partial class UC_FileTransfer_History_Item : UserControl
    {
        /// <summary>
        /// -1 marks a blank filler row; the history list's select-all and delete logic skip it.
        /// </summary>
        internal long ID = -1;

        public UC_FileTransfer_History_Item()
        {
            InitializeComponent();
        }

        private void CheckBox_Item_Checked(object sender, RoutedEventArgs e)
        {
            Grid_Main_Background.ImageSource = new BitmapImage(new System.Uri("pack://application:,,,/Images/FileTransfer/History/item_new.png"));
            if (!Class_DataCenter.Filter_AllCheck)
                Class_DataCenter.Filter_ItemCheck = true;
            Class_DataCenter.ChangeCheckItem = 1;
        }

        private void CheckBox_Item_Unchecked(object sender, RoutedEventArgs e)
        {
            Grid_Main_Background.ImageSource = new BitmapImage(new System.Uri("pack://application:,,,/Images/FileTransfer/History/item_old.png"));
            if (!Class_DataCenter.Filter_AllCheck)
                Class_DataCenter.Filter_ItemCheck = true;
            Class_DataCenter.ChangeCheckItem = -1;
        }
    }
}
