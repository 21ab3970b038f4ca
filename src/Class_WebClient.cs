using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SylaZo
{
    /// <summary>
    /// Calls the local service SYLAZO_SERVICE over HTTP at Class_DataCenter.ServiceURL. Each call
    /// is one GET request with escaped values and a plain-text answer. A failed request answers
    /// "" (or false, or 0), never an exception.
    /// </summary>
    public static class Class_WebClient
    {
        private static readonly HttpClient httpClient = new HttpClient() { Timeout = Timeout.InfiniteTimeSpan };

        // Ordinary calls give up after this; a transfer waits until the service has copied.
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Sends Command with the name/value pairs in Query and returns the answer's text.
        /// </summary>
        private static async Task<string> Request(string Command, TimeSpan Wait, params string[] Query)
        {
            try
            {
                StringBuilder Url = new StringBuilder(Class_DataCenter.ServiceURL + Command);
                for (int i = 0; i + 1 < Query.Length; i += 2)
                    Url.Append(i == 0 ? "?" : "&").Append(Query[i]).Append('=').Append(Uri.EscapeDataString(Query[i + 1] ?? ""));
                using (CancellationTokenSource Cancel = new CancellationTokenSource(Wait))
                using (HttpResponseMessage Response = await httpClient.GetAsync(Url.ToString(), Cancel.Token))
                {
                    if (Response.IsSuccessStatusCode)
                        return await Response.Content.ReadAsStringAsync(Cancel.Token);
                }
            }
            catch { }
            return "";
        }

        private static Task<string> Request(string Command, params string[] Query)
        {
            return Request(Command, RequestTimeout, Query);
        }

        internal static Task<string> SayHello()
        {
            return Request("SayHello");
        }

        /// <summary>
        /// Asks the service to refresh this machine's addresses and cloud drive folders in the
        /// registry.
        /// </summary>
        internal static Task<string> GetCloudStatus()
        {
            return Request("GetCloudStatus");
        }

        /// <summary>
        /// Online computers, one "ComputerName|MachineID|ExternalIPPort|InternalIP" line each.
        /// </summary>
        internal static Task<string> GetOnlineUser()
        {
            return Request("GetOnlineUser");
        }

        internal static async Task<bool> Login(string ID, string PW, string MachineID, string ExternalIPPort, string InternalIP)
        {
            return (await Request("Login", "ID", ID, "PW", PW, "MachineID", MachineID, "ExternalIPPort", ExternalIPPort, "InternalIP", InternalIP)).Equals("True");
        }

        internal static Task<string> Logout()
        {
            return Request("Logout");
        }

        /// <summary>
        /// The logged-in account's permission on the remote computer, 0 when unknown.
        /// </summary>
        internal static async Task<int> CheckPermission()
        {
            int Permission;
            return int.TryParse(await Request("CheckPermission"), out Permission) ? Permission : 0;
        }

        /// <summary>
        /// The listing of a folder, "" for the home view: the folder on the first line, then one
        /// "D|Name|FullPath" or "F|Name|FullPath" line per entry.
        /// </summary>
        internal static Task<string> GetPathFileList(bool Local, string Path)
        {
            return Request("GetPathFileList", "Local", Local.ToString(), "Path", Path);
        }

        internal static Task<string> DeleteFile(bool Local, string Path)
        {
            return Request("DeleteFile", "Local", Local.ToString(), "Path", Path);
        }

        internal static Task<string> AddNewFolder(bool Local, string Path)
        {
            return Request("AddNewFolder", "Local", Local.ToString(), "Path", Path);
        }

        internal static Task<string> PathRename(bool Local, bool IsDirectory, string OldPath, string NewPath)
        {
            return Request("PathRename", "Local", Local.ToString(), "IsDirectory", IsDirectory.ToString(), "OldPath", OldPath, "NewPath", NewPath);
        }

        /// <summary>
        /// Copies a local file or folder into a folder of the remote computer.
        /// </summary>
        internal static Task<string> Upload(string LocalPath, string RemotePath)
        {
            return Request("Upload", Timeout.InfiniteTimeSpan, "LocalPath", LocalPath, "RemotePath", RemotePath);
        }

        /// <summary>
        /// Copies a remote file or folder into a local folder.
        /// </summary>
        internal static Task<string> Download(string RemotePath, string LocalPath)
        {
            return Request("Download", Timeout.InfiniteTimeSpan, "RemotePath", RemotePath, "LocalPath", LocalPath);
        }

        internal static Task<string> DisableSoftAP()
        {
            return Request("DisableSoftAP");
        }

        internal static Task<string> EnableSoftAP(string GUID, string SSID, string PW)
        {
            return Request("EnableSoftAP", "GUID", GUID, "SSID", SSID, "PW", PW);
        }

        internal static Task<string> SaveHostednetwork(string GUID, string SSID, string PW)
        {
            return Request("SaveHostednetwork", "GUID", GUID, "SSID", SSID, "PW", PW);
        }

        /// <summary>
        /// The remembered hosted network as "GUID|SSID|PW", "" when there is none.
        /// </summary>
        internal static Task<string> ReadHostednetwork()
        {
            return Request("ReadHostednetwork");
        }

        /// <summary>
        /// "True" once the service has written the network adapters under the registry key
        /// Device.
        /// </summary>
        internal static Task<string> GetFormDeviceInfo()
        {
            return Request("GetFormDeviceInfo");
        }
    }
}
