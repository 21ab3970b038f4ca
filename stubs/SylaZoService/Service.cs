// SylaZoService: a stand-in for the Windows service SYLAZO_SERVICE (and through it for the
// remote computer and the Wi-Fi hosted network), used on machines where that service is not
// available. It answers the same HTTP commands, working on two folders that stand for drive C:
// of this computer and of the remote computer, and on the app's SQLite profile database.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Win32;

namespace SylaZoService
{
    public sealed class Service : IDisposable
    {
        private readonly string Prefix;
        private readonly string LocalRoot;
        private readonly string RemoteRoot;
        private readonly string ProfileDB;
        private readonly string RemoteName;
        private readonly string GoogleDrive;
        private readonly string PrefixHost;
        private readonly int PrefixPort;
        private readonly HttpListener Listener = new HttpListener();

        // Session and hosted network state, guarded by StateLock.
        private readonly object StateLock = new object();
        private string SessionUser;
        private string[] SavedNetwork;

        public Service(string Prefix, string LocalRoot, string RemoteRoot, string ProfileDB, string RemoteName, string GoogleDrive = "")
        {
            this.Prefix = Prefix;
            this.LocalRoot = Path.GetFullPath(LocalRoot);
            this.RemoteRoot = Path.GetFullPath(RemoteRoot);
            this.ProfileDB = ProfileDB;
            this.RemoteName = RemoteName;
            this.GoogleDrive = GoogleDrive ?? "";
            Uri PrefixUri = new Uri(Prefix);
            PrefixHost = PrefixUri.Host;
            PrefixPort = PrefixUri.Port;
        }

        public void Start()
        {
            Listener.Prefixes.Add(Prefix);
            Listener.Start();
            Task.Run(AcceptLoop);
        }

        public void Dispose()
        {
            Listener.Close();
        }

        private async Task AcceptLoop()
        {
            while (Listener.IsListening)
            {
                HttpListenerContext Context;
                try
                {
                    Context = await Listener.GetContextAsync();
                }
                catch (Exception)
                {
                    if (!Listener.IsListening)
                    {
                        return;
                    }
                    continue;
                }
                _ = Task.Run(() => Handle(Context));
            }
        }

        private void Handle(HttpListenerContext Context)
        {
            try
            {
                string RawUrl = Context.Request.RawUrl ?? "";
                int Mark = RawUrl.IndexOf('?');
                string UrlPath = Mark < 0 ? RawUrl : RawUrl.Substring(0, Mark);
                string Command = UrlPath.Substring(UrlPath.LastIndexOf('/') + 1);
                NameValueCollection Query = HttpUtility.ParseQueryString(Mark < 0 ? "" : RawUrl.Substring(Mark + 1));
                string Answer;
                try
                {
                    Answer = Run(Command, Query);
                }
                catch (Exception)
                {
                    Answer = "";
                }
                HttpListenerResponse Response = Context.Response;
                byte[] Body = Encoding.UTF8.GetBytes(Answer ?? "");
                Response.StatusCode = Answer == null ? 404 : 200;
                Response.ContentType = "text/plain; charset=utf-8";
                Response.ContentLength64 = Body.Length;
                Response.OutputStream.Write(Body, 0, Body.Length);
                Response.Close();
            }
            catch (Exception)
            {
                // The client went away or the listener stopped; nothing to answer.
            }
        }

        // Returns the answer of a command, or null for an unknown command.
        private string Run(string Command, NameValueCollection Query)
        {
            string Q(string Name) => Query[Name] ?? "";
            switch (Command)
            {
                case "SayHello": return "Wellcome";
                case "GetCloudStatus": return OperatingSystem.IsWindows() ? WriteCloudStatus() : "False";
                case "Login": return Login(Q("ID"), Q("PW"), Q("MachineID"));
                case "Logout":
                    lock (StateLock)
                    {
                        SessionUser = null;
                    }
                    return "True";
                case "CheckPermission": return Permission().ToString();
                case "GetPathFileList": return OnSide(Q("Local"), 1, Root => ListFolder(Root, Q("Path")), "");
                case "DeleteFile": return OnSide(Q("Local"), 3, Root => DeletePath(Root, Q("Path")), "False");
                case "AddNewFolder": return OnSide(Q("Local"), 2, Root => AddFolder(Root, Q("Path")), "False");
                case "PathRename":
                    return OnSide(Q("Local"), 2, Root => RenamePath(Root, Q("IsDirectory"), Q("OldPath"), Q("NewPath")), "False");
                case "Upload":
                    return Permission() < 2 ? "Deny" : Copy(Q("LocalPath"), LocalRoot, MapPath(Q("RemotePath"), RemoteRoot));
                case "Download":
                    return Permission() < 1 ? "Deny" : Copy(Q("RemotePath"), RemoteRoot, MapPath(Q("LocalPath"), LocalRoot));
                case "GetOnlineUser":
                    return RemoteName + "|MID-" + RemoteName + "|" + PrefixHost + ":" + PrefixPort + "|0.0.0.0";
                case "DisableSoftAP":
                    lock (StateLock)
                    {
                        SavedNetwork = null;
                    }
                    return "True";
                case "EnableSoftAP":
                    // A hosted network needs an adapter, a name and a key of 8 to 63 characters.
                    return Q("GUID") == "" || Q("SSID") == "" || Q("PW").Length < 8 || Q("PW").Length > 63 ? "False" : "True";
                case "SaveHostednetwork":
                    lock (StateLock)
                    {
                        SavedNetwork = new string[] { Q("GUID"), Q("SSID"), Q("PW") };
                    }
                    return "True";
                case "ReadHostednetwork":
                    lock (StateLock)
                    {
                        return SavedNetwork == null ? "" : string.Join("|", SavedNetwork);
                    }
                case "GetFormDeviceInfo": return OperatingSystem.IsWindows() ? WriteDeviceInfo() : "False";
                default: return null;
            }
        }

        // Runs a file command on the side chosen by Local ("True" = this computer); the remote
        // side first needs the given permission. A Local value that is not a bool answers Invalid.
        private string OnSide(string Local, int Needed, Func<string, string> Work, string Invalid)
        {
            if (!bool.TryParse(Local, out bool IsLocal))
            {
                return Invalid;
            }
            if (!IsLocal && Permission() < Needed)
            {
                return "Deny";
            }
            return Work(IsLocal ? LocalRoot : RemoteRoot);
        }

        // Splits a Windows path on drive C: into its folder names; null when the form is invalid.
        private static string[] SplitPath(string WindowsPath)
        {
            if (WindowsPath.Length < 2 || char.ToUpperInvariant(WindowsPath[0]) != 'C' || WindowsPath[1] != ':')
            {
                return null;
            }
            if (WindowsPath.Length > 2 && WindowsPath[2] != '\\')
            {
                return null;
            }
            string[] Parts = WindowsPath.Substring(2).Split('\\', StringSplitOptions.RemoveEmptyEntries);
            if (Parts.Any(Part => Part == "." || Part == ".." || Part.IndexOf('/') >= 0 || Part.IndexOf('\0') >= 0))
            {
                return null;
            }
            return Parts;
        }

        // Maps a Windows path to a path under Root; null when invalid.
        private static string MapPath(string WindowsPath, string Root)
        {
            string[] Parts = SplitPath(WindowsPath);
            return Parts == null ? null : Path.Combine(new string[] { Root }.Concat(Parts).ToArray());
        }

        private static bool IsRoot(string WindowsPath)
        {
            string[] Parts = SplitPath(WindowsPath);
            return Parts != null && Parts.Length == 0;
        }

        private static bool Exists(string FullPath)
        {
            return File.Exists(FullPath) || Directory.Exists(FullPath);
        }

        private static string ListFolder(string Root, string WindowsPath)
        {
            if (WindowsPath == "")
            {
                return "\r\nD|C:\\|C:\\";
            }
            string[] Parts = SplitPath(WindowsPath);
            string Folder = MapPath(WindowsPath, Root);
            if (Parts == null || !Directory.Exists(Folder))
            {
                return "";
            }
            string Shown = "C:\\" + string.Concat(Parts.Select(Part => Part + "\\"));
            List<string> Lines = new List<string> { Shown };
            IEnumerable<string> Folders = Directory.GetDirectories(Folder).Select(Path.GetFileName).OrderBy(Name => Name, StringComparer.OrdinalIgnoreCase);
            IEnumerable<string> Files = Directory.GetFiles(Folder).Select(Path.GetFileName).OrderBy(Name => Name, StringComparer.OrdinalIgnoreCase);
            Lines.AddRange(Folders.Select(Name => "D|" + Name + "|" + Shown + Name + "\\"));
            Lines.AddRange(Files.Select(Name => "F|" + Name + "|" + Shown + Name));
            return string.Join("\r\n", Lines);
        }

        private static string DeletePath(string Root, string WindowsPath)
        {
            string Target = MapPath(WindowsPath, Root);
            if (Target == null || IsRoot(WindowsPath))
            {
                return "False";
            }
            if (File.Exists(Target))
            {
                File.Delete(Target);
                return "True";
            }
            if (Directory.Exists(Target))
            {
                Directory.Delete(Target, true);
                return "True";
            }
            return "False";
        }

        private static string AddFolder(string Root, string WindowsPath)
        {
            string Target = MapPath(WindowsPath, Root);
            if (Target == null || IsRoot(WindowsPath) || Exists(Target) || !Directory.Exists(Path.GetDirectoryName(Target)))
            {
                return "False";
            }
            Directory.CreateDirectory(Target);
            return "True";
        }

        private static string RenamePath(string Root, string IsDirectoryText, string OldPath, string NewPath)
        {
            string Source = MapPath(OldPath, Root);
            string Target = MapPath(NewPath, Root);
            if (!bool.TryParse(IsDirectoryText, out bool IsDirectory) || Source == null || Target == null
                || IsRoot(OldPath) || IsRoot(NewPath) || Exists(Target) || !Directory.Exists(Path.GetDirectoryName(Target)))
            {
                return "False";
            }
            if (IsDirectory && Directory.Exists(Source))
            {
                Directory.Move(Source, Target);
                return "True";
            }
            if (!IsDirectory && File.Exists(Source))
            {
                File.Move(Source, Target);
                return "True";
            }
            return "False";
        }

        // Copies the file or folder SourcePath (under SourceRoot) into the existing folder
        // TargetFolder, keeping its name. A whole drive cannot be copied.
        private static string Copy(string SourcePath, string SourceRoot, string TargetFolder)
        {
            string Source = MapPath(SourcePath, SourceRoot);
            if (Source == null || IsRoot(SourcePath) || TargetFolder == null || !Exists(Source) || !Directory.Exists(TargetFolder))
            {
                return "False";
            }
            string Name = Path.GetFileName(Source);
            string Target = Path.Combine(TargetFolder, Name);
            string SourceFull = Path.GetFullPath(Source) + Path.DirectorySeparatorChar;
            if (Exists(Target) || (Path.GetFullPath(Target) + Path.DirectorySeparatorChar).StartsWith(SourceFull, StringComparison.Ordinal))
            {
                return "False";
            }
            CopyEntry(Source, Target);
            return "True";
        }

        private static void CopyEntry(string Source, string Target)
        {
            if (File.Exists(Source))
            {
                File.Copy(Source, Target);
                return;
            }
            Directory.CreateDirectory(Target);
            foreach (string Entry in Directory.GetFileSystemEntries(Source))
            {
                CopyEntry(Entry, Path.Combine(Target, Path.GetFileName(Entry)));
            }
        }

        private SQLiteConnection OpenProfileDB()
        {
            if (!File.Exists(ProfileDB))
            {
                return null;
            }
            SQLiteConnection Connection = new SQLiteConnection("Data source=" + ProfileDB);
            Connection.Open();
            return Connection;
        }

        private string Login(string ID, string PW, string MachineID)
        {
            bool Valid = false;
            if (MachineID == "MID-" + RemoteName)
            {
                using (SQLiteConnection Connection = OpenProfileDB())
                {
                    if (Connection != null)
                    {
                        using (SQLiteCommand Command = new SQLiteCommand(
                            "SELECT COUNT(*) FROM Profile WHERE Username = @Username AND Password = @Password AND Enable = 1", Connection))
                        {
                            Command.Parameters.AddWithValue("@Username", ID);
                            Command.Parameters.AddWithValue("@Password", PW);
                            Valid = Convert.ToInt64(Command.ExecuteScalar()) > 0;
                        }
                    }
                }
            }
            lock (StateLock)
            {
                SessionUser = Valid ? ID : null;
            }
            return Valid ? "True" : "False";
        }

        // The session user's permission, read fresh from the profile DB; 0 when none.
        private long Permission()
        {
            string User;
            lock (StateLock)
            {
                User = SessionUser;
            }
            if (User == null)
            {
                return 0;
            }
            using (SQLiteConnection Connection = OpenProfileDB())
            {
                if (Connection == null)
                {
                    return 0;
                }
                using (SQLiteCommand Command = new SQLiteCommand(
                    "SELECT Permission FROM Profile WHERE Username = @Username AND Enable = 1 ORDER BY ID LIMIT 1", Connection))
                {
                    Command.Parameters.AddWithValue("@Username", User);
                    object Value = Command.ExecuteScalar();
                    return Value == null || Value is DBNull ? 0 : Convert.ToInt64(Value);
                }
            }
        }

        [SupportedOSPlatform("windows")]
        private string WriteCloudStatus()
        {
            string InternalIP = NetworkInterface.GetAllNetworkInterfaces()
                .Where(Nic => Nic.OperationalStatus == OperationalStatus.Up && Nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(Nic => Nic.GetIPProperties().UnicastAddresses)
                .Where(Address => Address.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(Address => Address.Address.ToString())
                .FirstOrDefault() ?? "0.0.0.0";
            using (RegistryKey Key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SylaZo\AppStore"))
            {
                Key.SetValue("InternalIP", InternalIP);
                Key.SetValue("ExternalIP", PrefixHost);
                if (GoogleDrive != "")
                {
                    Key.SetValue("GoogleDrive", GoogleDrive);
                }
            }
            return "True";
        }

        [SupportedOSPlatform("windows")]
        private static string WriteDeviceInfo()
        {
            using (RegistryKey Device = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SylaZo\Device"))
            {
                foreach (string SubKey in Device.GetSubKeyNames())
                {
                    Device.DeleteSubKeyTree(SubKey);
                }
                foreach (NetworkInterface Nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    string MediaType = Nic.NetworkInterfaceType switch
                    {
                        NetworkInterfaceType.Ethernet or NetworkInterfaceType.Ethernet3Megabit or NetworkInterfaceType.FastEthernetT
                            or NetworkInterfaceType.FastEthernetFx or NetworkInterfaceType.GigabitEthernet => "LAN",
                        NetworkInterfaceType.Ppp => "PPPOE",
                        _ => null
                    };
                    if (MediaType == null || Nic.OperationalStatus != OperationalStatus.Up)
                    {
                        continue;
                    }
                    using (RegistryKey Key = Device.CreateSubKey(Nic.Id))
                    {
                        Key.SetValue("Name", Nic.Name);
                        Key.SetValue("MediaType", MediaType);
                    }
                }
            }
            return "True";
        }
    }
}
