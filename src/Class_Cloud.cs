using System;
using System.Windows.Controls;

namespace SylaZo
{
    /// <summary>
    /// The computers that the service finds online through the cloud drive folder.
    /// </summary>
    public static class Class_Cloud
    {
        /// <summary>
        /// Fills List_OnlineUserInfo and the remote computer combo in the same order, so that
        /// one index reads both, and keeps the computer chosen before when it is still online.
        /// With none online, the combo holds only the M_Alert_NoOnlineUser line, which cannot be
        /// chosen, and nothing is selected.
        /// </summary>
        internal static async void LoadOnlineUser()
        {
            ComboBox Combo = Class_DataCenter.UC_FileTransfer_Transfer.ComboBox_RemoteComputer;
            string OnlineUser = await Class_WebClient.GetOnlineUser();
            string Selected = Class_DataCenter.HaveOnlineUser ? Convert.ToString(Combo.SelectedValue) : "";

            Class_DataCenter.List_OnlineUserInfo.Clear();
            Combo.Items.Clear();
            foreach (string Line in OnlineUser.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                // "ComputerName|MachineID|ExternalIPPort|InternalIP"
                string[] User = Line.Split('|');
                if (User.Length == 4)
                {
                    Class_DataCenter.List_OnlineUserInfo.Add(new Class_DataCenter.OnlineUserInfo() { ComputerName = User[0], MachineID = User[1], ExternalIPPort = User[2], InternalIP = User[3] });
                    Combo.Items.Add(User[0]);
                }
            }

            Class_DataCenter.HaveOnlineUser = Class_DataCenter.List_OnlineUserInfo.Count > 0;
            if (Class_DataCenter.HaveOnlineUser)
                Combo.SelectedIndex = Math.Max(0, Combo.Items.IndexOf(Selected));
            else
            {
                Combo.Items.Add(new ComboBoxItem() { Content = Class_DataCenter.LoadMultiLang("M_Alert_NoOnlineUser"), IsEnabled = false });
                Combo.SelectedIndex = -1;
            }
        }
    }
}
