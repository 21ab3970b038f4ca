/*
 * Sets up a SoftAP hotspot and lists wired and PPPoE devices for it, storing shared results in
 * static fields on Class_DataCenter. Device and hotspot work goes through Class_WebClient calls
 * that report success as the string "True". The device list is read from the registry only after
 * the web call succeeds. SoftAP_Process chains disable, enable and save, then reads the active
 * hotspot back into Class_DataCenter.recordDeviceInfo. If an earlier step fails, it calls
 * ResetToDefault.
 */
using QUABEVEL;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SylaZo
{
    /// <summary>
    /// SoftAP 有線網路管理相關功能都放這裡
    /// </summary>
    public static class Class_SoftAP
    {
        /// <summary>
        /// 偵測是否有無線網卡
        /// </summary>
        /// <returns></returns>
        internal static bool Detect_WirelessDevice()
        {
            string[] wirelessLog;
            bool Check = Class_CallExternal.Process_ExecuteInfo("netsh.exe", "wlan show interface", true, '\r', out wirelessLog);
            // More than four entries in the netsh "wlan show interface" output counts as having a
            // wireless interface; shorter output is treated as none.
            if (wirelessLog.Length > 4) return true;
            else
            {
                // The UI switch flag is set before the modal error box, so it is already true
                // while the dialog is shown.
                Class_DataCenter.SoftAP_UI_Switch = true;
                new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "M_Error_NotHaveWireless", "", "M_Msgbox_OK", "").ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// 刪除熱點的SSID
        /// </summary>
        /// <returns></returns>
        internal static async Task<bool> ResetToDefault()
        {
            // Only the exact string "True" counts as success; any other reply returns false.
            if ((await Class_WebClient.DisableSoftAP()).Equals("True")) return true;
            else return false;
        }

        /// <summary>
        /// 從網頁取得裝置列表
        /// </summary>
        /// <returns></returns>
        internal static async Task<bool> GetFormDeviceInfo()
        {
            string FormDeviceName = "";
            string FormDeviceType = "";
            // Cleared first, so a failed web call or a missing "Device" key leaves the list empty
            // rather than stale.
            Class_DataCenter.List_LanDeviceInfo.Clear();
            if ((await Class_WebClient.GetFormDeviceInfo()).Equals("True"))
            {
                // 列出連線的網路裝置
                List<string> Device_List = Class_Registry.GetSubKeyNames("Device");
                // A null subkey list returns false with the list left empty.
                if (Device_List != null)
                {
                    foreach (var item in Device_List)
                    {
                        // The registry "Name" value becomes DeviceName and the subkey name becomes
                        // DeviceGUID.
                        FormDeviceName = Class_Registry.GetKeyValue($"Device\\{item}", "Name");
                        // MediaType decides inclusion: "LAN" and "PPPOE" entries are added and any
                        // other value is skipped.
                        FormDeviceType = Class_Registry.GetKeyValue($"Device\\{item}", "MediaType");
                        // 如果有讀到實體網路裝置 LAN 就加進清單
                        if (FormDeviceType.Equals("LAN"))
                        {
                            Class_DataCenter.LanDeviceInfo lanDeviceInfo = new Class_DataCenter.LanDeviceInfo();

                            lanDeviceInfo.DeviceGUID = item;
                            lanDeviceInfo.DeviceName = FormDeviceName;
                            lanDeviceInfo.DeviceType = FormDeviceType;

                            Class_DataCenter.List_LanDeviceInfo.Add(lanDeviceInfo);
                        }
                        // 如果有讀到 PPPOE 網路裝置 LAN 就加進清單
                        else if (FormDeviceType.Equals("PPPOE"))
                        {
                            Class_DataCenter.LanDeviceInfo lanDeviceInfo = new Class_DataCenter.LanDeviceInfo();

                            lanDeviceInfo.DeviceGUID = item;
                            lanDeviceInfo.DeviceName = FormDeviceName;
                            lanDeviceInfo.DeviceType = FormDeviceType;

                            Class_DataCenter.List_LanDeviceInfo.Add(lanDeviceInfo);
                        }
                    }
                    // Returns true once the registry was read, even when no LAN or PPPOE device
                    // matched.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 熱點程序
        /// </summary>
        /// <returns></returns>
        internal static async Task<bool> SoftAP_Process(string FormDeviceGUID, string In_SSID, string In_PW, bool PPPOE, string PPPOE_Name)
        {
            // 檢查使用者輸入欄位
            if (string.IsNullOrEmpty(FormDeviceGUID) || string.IsNullOrEmpty(In_SSID) || string.IsNullOrEmpty(In_PW))
            {
                new W_Msgbox(W_Msgbox.Enum_MsgBoxType.OK, "Error_ReStartAPP", "", "M_Msgbox_OK", "").ShowDialog();
                return false;
            }

            // Step number that moves 0 → 10 → 20 → 30 only when each web call returns "True", so a
            // failed step blocks all later ones.
            int SoftAP_Process_ID = 0;

            #region 程序(通常先關閉再執行)
            if (SoftAP_Process_ID == 0)
            {
                if ((await Class_WebClient.DisableSoftAP()).Equals("True"))
                    SoftAP_Process_ID = 10;
            }
            if (SoftAP_Process_ID == 10)
            {
                if ((await Class_WebClient.EnableSoftAP(FormDeviceGUID, In_SSID, In_PW)).Equals("True"))
                    SoftAP_Process_ID = 20;
            }
            if (SoftAP_Process_ID == 20)
            {
                if ((await Class_WebClient.SaveHostednetwork(FormDeviceGUID, In_SSID, In_PW)).Equals("True"))
                    SoftAP_Process_ID = 30;
            }
            // Example: if EnableSoftAP fails, the step stays at 10, checks 20 and 30 are skipped,
            // and the else branch disables the hotspot. If all three calls succeed but the
            // read-back fails, false is returned without a reset.
            if (SoftAP_Process_ID == 30)
            {
                // 每次啟動WINDOWS服務時 SylaZo 會檢測熱點是否有啟用並修復(有確保熱點使用 SSID和PW 來啟用)
                if (await ReadHostednetwork())
                    return true;
            }
            else
            {
                await ResetToDefault();
            }
            #endregion

            return false;
        }

        /// <summary>
        /// 讀取當前有啟用的熱點資訊
        /// </summary>
        /// <returns></returns>
        internal static async Task<bool> ReadHostednetwork()
        {
            string HostednetworkInfo;
            string[] Fields;

            HostednetworkInfo = await Class_WebClient.ReadHostednetwork();
            // Expects "GUID|SSID|PW", e.g. "abc|MyNet|secret" splits into three fields. An empty
            // reply gives one field, and any count other than three returns false.
            Fields = HostednetworkInfo.Split('|');
            if (Fields != null && Fields.Length == 3 )
            {
                // 紀錄目前有布建的熱點裝置資訊
                Class_DataCenter.recordDeviceInfo = new Class_DataCenter.RecordDeviceInfo();
                Class_DataCenter.recordDeviceInfo.DeviceGUID = Fields[0];
                Class_DataCenter.recordDeviceInfo.SSID = Fields[1];
                Class_DataCenter.recordDeviceInfo.PW = Fields[2];
                return true;
            }
            return false;
        }
    }
}
