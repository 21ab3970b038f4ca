/*
 * Panel that turns a chosen LAN device into a soft access point. Apply reads the device at the
 * combo box's selected index from Class_DataCenter.List_LanDeviceInfo, so the combo entries must
 * be in that list's order. It checks the SSID and password, calls Class_SoftAP.SoftAP_Process, and
 * on success records the status and hides the panel. SoftAP_UI_Switch is cleared for the attempt
 * and set again afterwards. Typing or changing the selection re-enables Apply.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using QUABEVEL;

namespace SylaZo
{
    /// <summary>
    /// Interaction logic for UC_SoftAP.xaml
    /// </summary>
    public partial class UC_SoftAP : UserControl
    {
        public UC_SoftAP()
        {
            InitializeComponent();
        }

        private void Button_SoftAP_Close_Click(object sender, RoutedEventArgs e)
        {
            Class_DataCenter.ShowSoftAP = false;
        }

        private async void Button_SoftAP_Apply_Click(object sender, RoutedEventArgs e)
        {
            // -1 means nothing is selected, and then the click does nothing, not even touching the
            // UI switch.
            int selectedIndex = ComboBox_SoftAP_Form.SelectedIndex;

            if (selectedIndex > -1)
            {
                // Close UI switch
                Class_DataCenter.SoftAP_UI_Switch = false;

                // Find out selected device info
                Class_DataCenter.LanDeviceInfo selected_device = Class_DataCenter.List_LanDeviceInfo[selectedIndex];
                string strGUID = selected_device.DeviceGUID;
                string strDeviceName = selected_device.DeviceName;
                string strModel = selected_device.DeviceType;

                // Get SSID & PW
                string strSSID = TextBox_SoftAP_SSID.Text;
                string strPW = TextBox_SoftAP_PW.Text;

                // If SSID or PW is empty, show msg
                if (string.IsNullOrEmpty(strSSID) || string.IsNullOrEmpty(strPW))
                {
                    W_Msgbox msgbox = new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_Error_InputSoftAPSetting", "", "M_Msgbox_OK", "");
                    msgbox.ShowDialog();
                }
                // Check PW length
                else if (strPW.Length < 8 || strPW.Length > 63)
                {
                    W_Msgbox msgbox = new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_Error_WrongSoftAPSetting", "", "M_Msgbox_OK", "");
                    msgbox.ShowDialog();
                }
                else
                {
                    // If transform success
                    if (await Class_SoftAP.SoftAP_Process(strGUID, strSSID, strPW, strModel.Equals("PPPOE"), strDeviceName))
                    {
                        Class_DataCenter.SoftAP_Status = true;
                        Class_DataCenter.ShowSoftAP = false;
                    }
                }
                // Open UI switch
                Class_DataCenter.SoftAP_UI_Switch = true;
            }
        }

        /// <summary>
        /// Any key in either text box re-enables Apply; this file only ever enables it.
        /// </summary>
        private void TextBox_SoftAP_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            Button_SoftAP_Apply.IsEnabled = true;
        }

        private void ComboBox_SoftAP_Form_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Button_SoftAP_Apply.IsEnabled = true;
        }
    }
}
