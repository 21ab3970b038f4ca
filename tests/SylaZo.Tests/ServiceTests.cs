using System.IO;
using System.Threading.Tasks;
using SylaZo;
using Xunit;

namespace SylaZo.Tests
{
    /// <summary>
    /// The program's service calls, each against the stand-in service started for the test.
    /// </summary>
    public class ServiceTests
    {
        [Fact]
        public async Task DetectServerStatus_IsTrueOnlyWhileTheServiceAnswers()
        {
            using (new ServiceRun())
            {
                Assert.True(await Class_APP.DetectServerStatus());
            }
            // The service from the block above is closed, and a newly picked free port has nothing
            // listening on it, so detection must fail.
            Class_DataCenter.ServiceURL = "http://127.0.0.1:" + ServiceRun.FreePort() + "/";
            Assert.False(await Class_APP.DetectServerStatus());
        }

        [Fact]
        public async Task Login_ChecksTheProfileDatabase_AndGivesThePermission()
        {
            using (ServiceRun Run = new ServiceRun())
            {
                // Permission 2 goes in as index 1 and is stored plus one. CheckPermission then
                // reads it fresh from the profile database.
                Assert.True(Run.Login("erin", "erin-pass", 2));
                Assert.Equal(2, await Class_WebClient.CheckPermission());

                await Class_WebClient.Logout();
                Assert.Equal(0, await Class_WebClient.CheckPermission());

                // A wrong password, or a computer other than the online one, is refused.
                Assert.False(await Class_WebClient.Login("erin", "not-hers", "MID-REMOTE-PC", "", ""));
                Assert.False(await Class_WebClient.Login("erin", "erin-pass", "MID-OTHER-PC", "", ""));
                // A failed login leaves no session user, so the permission reads 0.
                Assert.Equal(0, await Class_WebClient.CheckPermission());
            }
        }

        [Fact]
        public async Task LocalFiles_AreListedMadeRenamedAndDeletedOnDisk()
        {
            using (ServiceRun Run = new ServiceRun())
            {
                File.WriteAllText(Path.Combine(Run.LocalRoot, "a.txt"), "a");

                // An empty path lists only the drive: an empty first line, then one folder entry
                // for C:\.
                Assert.Equal("\r\nD|C:\\|C:\\", await Class_WebClient.GetPathFileList(true, ""));
                Assert.Equal("True", await Class_WebClient.AddNewFolder(true, "C:\\Docs\\"));
                // "C:" is accepted without a backslash. The listing starts with the folder shown
                // as "C:\", then lists folders before files, each as kind|name|full path and
                // sorted by name within its kind.
                Assert.Equal("C:\\\r\nD|Docs|C:\\Docs\\\r\nF|a.txt|C:\\a.txt", await Class_WebClient.GetPathFileList(true, "C:"));

                // The false argument marks a file, which is moved into Docs under a new name.
                Assert.Equal("True", await Class_WebClient.PathRename(true, false, "C:\\a.txt", "C:\\Docs\\b.txt"));
                Assert.Equal("a", File.ReadAllText(Path.Combine(Run.LocalRoot, "Docs", "b.txt")));
                Assert.False(File.Exists(Path.Combine(Run.LocalRoot, "a.txt")));

                // Deleting a folder also removes its contents. The second delete finds nothing
                // there and answers False.
                Assert.Equal("True", await Class_WebClient.DeleteFile(true, "C:\\Docs\\"));
                Assert.False(Directory.Exists(Path.Combine(Run.LocalRoot, "Docs")));
                Assert.Equal("False", await Class_WebClient.DeleteFile(true, "C:\\Docs\\"));
            }
        }

        [Fact]
        public async Task RemoteFiles_FollowThePermission()
        {
            using (ServiceRun Run = new ServiceRun())
            {
                File.WriteAllText(Path.Combine(Run.RemoteRoot, "keep.txt"), "k");
                // With no login, the remote side answers Deny even for a listing.
                Assert.Equal("Deny", await Class_WebClient.GetPathFileList(false, "C:\\"));

                Assert.True(Run.Login("frank", "frank-pass", 2));
                Assert.Equal("C:\\\r\nF|keep.txt|C:\\keep.txt", await Class_WebClient.GetPathFileList(false, "C:\\"));
                Assert.Equal("True", await Class_WebClient.AddNewFolder(false, "C:\\Shared\\"));
                // Deleting needs permission 3, so permission 2 is refused and the file stays.
                Assert.Equal("Deny", await Class_WebClient.DeleteFile(false, "C:\\keep.txt"));
                Assert.True(File.Exists(Path.Combine(Run.RemoteRoot, "keep.txt")));
            }
        }

        [Fact]
        public async Task UploadAndDownload_CopyARealFileBetweenTheComputers()
        {
            using (ServiceRun Run = new ServiceRun())
            {
                // 70000 bytes from a fixed seed make the byte-for-byte comparison below
                // repeatable.
                byte[] Content = new byte[70000];
                new System.Random(7).NextBytes(Content);
                File.WriteAllBytes(Path.Combine(Run.LocalRoot, "photo.jpg"), Content);
                Directory.CreateDirectory(Path.Combine(Run.RemoteRoot, "In"));
                File.WriteAllText(Path.Combine(Run.RemoteRoot, "report.txt"), "remote report");

                // Uploading needs permission 2, and with no session the permission is 0.
                Assert.Equal("Deny", await Class_WebClient.Upload("C:\\photo.jpg", "C:\\In\\"));
                Assert.True(Run.Login("gina", "gina-pass", 2));

                Assert.Equal("True", await Class_WebClient.Upload("C:\\photo.jpg", "C:\\In\\"));
                Assert.Equal(Content, File.ReadAllBytes(Path.Combine(Run.RemoteRoot, "In", "photo.jpg")));
                // The remote report.txt is copied into the local root under the same name.
                Assert.Equal("True", await Class_WebClient.Download("C:\\report.txt", "C:\\"));
                Assert.Equal("remote report", File.ReadAllText(Path.Combine(Run.LocalRoot, "report.txt")));
            }
        }

        [Fact]
        public async Task SoftAP_RemembersTheHostedNetwork_UntilItIsReset()
        {
            using (new ServiceRun())
            {
                // A fresh service has no saved network, so the read fails.
                Assert.False(await Class_SoftAP.ReadHostednetwork());

                Assert.Equal("True", await Class_WebClient.EnableSoftAP("{A1}", "My Net", "pass word 1"));
                Assert.Equal("True", await Class_WebClient.SaveHostednetwork("{A1}", "My Net", "pass word 1"));
                Assert.True(await Class_SoftAP.ReadHostednetwork());
                Assert.Equal("{A1}", Class_DataCenter.recordDeviceInfo.DeviceGUID);
                Assert.Equal("My Net", Class_DataCenter.recordDeviceInfo.SSID);
                Assert.Equal("pass word 1", Class_DataCenter.recordDeviceInfo.PW);

                // After the reset, the saved network is expected to be gone.
                Assert.True(await Class_SoftAP.ResetToDefault());
                Assert.False(await Class_SoftAP.ReadHostednetwork());

                // The service joins the saved fields with '|', so "{A1}|My Net|pass|word" splits
                // into four parts, and ReadHostednetwork is expected to reject it.
                await Class_WebClient.SaveHostednetwork("{A1}", "My Net", "pass|word");
                Assert.False(await Class_SoftAP.ReadHostednetwork());
            }
        }
    }
}
