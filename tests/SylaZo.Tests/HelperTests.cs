/*
 * Checks two helpers: Class_CallExternal.Process_ExecuteInfo, which runs a program and splits its
 * output into lines, and Class_DataCenter.SearchDenyPath, which refuses only the cloud service
 * folder inside the configured Google Drive path.
 */
using QUABEVEL;
using SylaZo;
using Xunit;

namespace SylaZo.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ExecuteInfo_ReturnsTheProgramsLines_AndNoneWhenItCannotStart()
        {
            string[] Lines;
            // printf expands the \n escapes itself, so the output ends in a newline; the test
            // expects three lines with no empty piece after that last newline.
            Assert.True(Class_CallExternal.Process_ExecuteInfo("printf", "\"one\\ntwo\\nthree\\n\"", true, '\n', out Lines));
            Assert.Equal(new[] { "one", "two", "three" }, Lines);

            // Class_SoftAP.Detect_WirelessDevice reads Length of what comes back.
            Assert.False(Class_CallExternal.Process_ExecuteInfo("no-such-program-sylazo", "", true, '\r', out Lines));
            // A program that cannot start gives false and an empty array, not null.
            Assert.Empty(Lines);
        }

        [Fact]
        public void SearchDenyPath_RefusesTheCloudDrivesServiceFolderOnly()
        {
            // SearchDenyPath reads these static fields, so the test sets both; Dropbox is left
            // empty.
            Class_DataCenter.GoogleDrive = "C:\\Users\\Ann\\Google Drive\\";
            Class_DataCenter.Dropbox = "";

            Assert.True(Class_DataCenter.SearchDenyPath("C:\\Users\\Ann\\Google Drive\\" + Class_DataCenter.CloudBasePath));
            // The lower-case form is also expected to be refused, so the match ignores case.
            Assert.True(Class_DataCenter.SearchDenyPath("c:\\users\\ann\\google drive\\" + Class_DataCenter.CloudBasePath + "Inbox\\"));
            Assert.False(Class_DataCenter.SearchDenyPath("C:\\Users\\Ann\\Google Drive\\Photos\\"));
            Assert.False(Class_DataCenter.SearchDenyPath("C:\\"));
        }
    }
}
