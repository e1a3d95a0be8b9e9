using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NorleRio;
using wxmClient.com.dortanex.ups;
using Xunit;

namespace wxmClient.Tests
    {
    /// <summary>
    /// The client's jobs through frmMain's own menu items, against the service's stand-in.
    /// </summary>
    public class ClientTests : IClassFixture<StandIn>
        {
        /// <summary>
        /// The program's folder with its trailing separator, so names are appended by plain
        /// concatenation.
        /// </summary>
        private static readonly string Dir = MessLog.ApplicationPath();
        private readonly StandIn standIn;

        public ClientTests(StandIn standIn)
            {
            this.standIn = standIn;
            // xUnit builds a new instance for each test, so this cleanup runs before every test;
            // File.Delete on a missing file does nothing.
            foreach (string name in new[] { "worldpro.ini", "wpsystem.ini", "wxmClient.log" })
                {
                File.Delete(Dir + name);
                }

            // Directory.Delete throws on a missing folder, hence the check; the recursive delete
            // also drops any .dmt left by an earlier test.
            if (Directory.Exists(Dir + "send"))
                {
                Directory.Delete(Dir + "send", true);
                }

            Directory.CreateDirectory(Dir + "send");
            Directory.CreateDirectory(Dir + frmMain.LOCAL_TEMPRECVDIR);
            }

        private static INIFile WorldPro(string account, string user, string mode)
            {
            // Each Write rereads and rewrites the file, so the three calls build worldpro.ini
            // section by section; an empty user is written as "User=" and reads back as empty.
            INIFile ini = new INIFile(Dir + "worldpro.ini");
            ini.Write("Shipper Information", "UPSAccount", account);
            ini.Write("ASYNC", "User", user);
            ini.Write("System settings", "Mode", mode);
            return ini;
            }

        // a pending object of the stand-in for the user, with one file
        private string Pending(string user, string file, string text)
            {
            string pending = Path.Combine(this.standIn.Data, user, "update1");
            Directory.CreateDirectory(pending);
            File.WriteAllText(Path.Combine(pending, file), text);
            return pending;
            }

        private static T Field<T>(frmMain form, string name)
            {
            // A misspelt name makes GetField return null and this line throw
            // NullReferenceException.
            return (T)typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            }

        // clicks the menu item, returns what the window shows
        private static string Click(frmMain form, string item)
            {
            // The status text is read right after the click, so the checks rely on the handler
            // finishing its job inside PerformClick.
            Field<ToolStripMenuItem>(form, item).PerformClick();
            return Field<TextBox>(form, "txtStatus").Text;
            }

        [Fact]
        public void StartPutsTheVersionInTheTitleAndMakesRecvWorkingBesideTheProgram()
            {
            // With the receive folder gone and the working directory moved to the temp folder, the
            // form must recreate LOCAL_TEMPRECVDIR beside the program, not in the working
            // directory.
            Directory.Delete(Dir + frmMain.LOCAL_RECVDIR, true);
            Environment.CurrentDirectory = Path.GetTempPath();
            try
                {
                using (frmMain form = new frmMain())
                    {
                    form.Show();
                    Assert.EndsWith(" v1.0.0.0", form.Text);
                    Assert.True(Directory.Exists(Dir + frmMain.LOCAL_TEMPRECVDIR));
                    }
                }
            finally
                {
                // Restored in finally so a failed assertion does not leave later tests running
                // from the temp folder.
                Environment.CurrentDirectory = Dir;
                }
            }

        [Fact]
        public void TestLogsSuccessInTheWindowAndTheLog()
            {
            WorldPro("A1B2C3", string.Empty, "1");
            using (frmMain form = new frmMain())
                {
                Assert.Contains("Connection Test Successful", Click(form, "mnuTest"));
                }

            // The log is read after the form is disposed.
            Assert.Contains("Connection Test Successful", File.ReadAllText(Dir + "wxmClient.log"));
            }

        [Fact]
        public void NewAccountWritesTheIssuedUserAndCheckInSucceedsForIt()
            {
            INIFile ini = WorldPro("A1B2C3", string.Empty, "1");
            using (frmMain form = new frmMain())
                {
                Click(form, "mnuNewAccount");
                string user = ini.Read("ASYNC", "User");
                Assert.True(user.Length >= 7 && Directory.Exists(Path.Combine(this.standIn.Data, user)));
                Assert.Contains("Check In succesful for account A1B2C3", Click(form, "mnuCheckIn"));
                Assert.Equal(new[] { "E", user }, File.ReadAllLines(Path.Combine(this.standIn.Data, user, "checkin")).Skip(1).Take(2));
                }
            }

        [Fact]
        public void ABadShipperOrUserIsLoggedAndNotSent()
            {
            INIFile ini = WorldPro("A1B2", string.Empty, "1");
            // A new user would add a folder, so an unchanged count shows the bad shipper stopped
            // NewUser before the service was called.
            int users = Directory.GetDirectories(this.standIn.Data).Length;
            using (frmMain form = new frmMain())
                {
                Assert.Contains("Invalid Shipper in worldpro.ini", Click(form, "mnuNewAccount"));
                Assert.Equal(users, Directory.GetDirectories(this.standIn.Data).Length);
                ini.Write("Shipper Information", "UPSAccount", "A1B2C3");
                ini.Write("ASYNC", "User", "U0001");
                Assert.Contains("Invalid User in worldpro.ini", Click(form, "mnuCheckIn"));
                ini.Write("ASYNC", "User", string.Empty);
                Assert.Contains("Download Invalid User in worldpro.ini", Click(form, "mnuDownload"));
                }
            }

        [Fact]
        public void UploadSendsTheFilesBlockByBlockAndDeletesEachSentDmt()
            {
            WorldPro("A1B2C3", "U000042", "1");
            File.WriteAllText(Dir + "wpsystem.ini", "[Printer]\r\nPort=1\r\n");
            // A fixed seed makes the content repeatable; 70001 is odd, so the file cannot split
            // evenly into power-of-two blocks and its last block is short.
            byte[] big = new byte[70001];
            new Random(1).NextBytes(big);
            File.WriteAllBytes(Dir + "send/1.dmt", big);
            File.WriteAllBytes(Dir + "send/2.dmt", new byte[] { 1, 2, 3 });
            // Removing the destination first means the A1B2C3_*.dmt files counted below come from
            // this run only.
            string mailups = Path.Combine(this.standIn.Data, "inetpub/ftproot/mailups");
            if (Directory.Exists(mailups))
                {
                Directory.Delete(mailups, true);
                }

            using (frmMain form = new frmMain())
                {
                Assert.Contains("Block 3 sent", Click(form, "mnuUpload"));
                }

            string accounts = Path.Combine(this.standIn.Data, "inetpub/wwwroot/AcctFiles");
            // Both ini files must arrive byte for byte under AcctFiles, named after the user.
            Assert.Equal(File.ReadAllBytes(Dir + "worldpro.ini"), File.ReadAllBytes(Path.Combine(accounts, "worldpro/U000042.ini")));
            Assert.Equal(File.ReadAllBytes(Dir + "wpsystem.ini"), File.ReadAllBytes(Path.Combine(accounts, "wpsystem/U000042.ini")));
            // Sorted sizes 3 and 70001 show both files arrived, each named with the account prefix
            // and the .dmt extension.
            Assert.Equal(new[] { 3, big.Length }, Directory.GetFiles(mailups, "A1B2C3_*.dmt").Select(f => (int)new FileInfo(f).Length).OrderBy(n => n));
            Assert.Contains(Directory.GetFiles(mailups), f => File.ReadAllBytes(f).SequenceEqual(big));
            Assert.Empty(Directory.GetFiles(Dir + "send"));

            // with no send folder the failure is logged and Upload stays usable
            Directory.Delete(Dir + "send");
            using (frmMain form = new frmMain())
                {
                Assert.Contains("Excp Upload: ", Click(form, "mnuUpload"));
                // Upload must be enabled again after the failure, or a later round could not use
                // it.
                Assert.True(Field<ToolStripMenuItem>(form, "mnuUpload").Enabled);
                }
            }

        [Fact]
        public void UploadWithNoServiceRetriesAndKeepsTheDmt()
            {
            WorldPro("A1B2C3", "U000042", "1");
            File.WriteAllBytes(Dir + "send/1.dmt", new byte[] { 1 });
            using (frmMain form = new frmMain())
                {
                Field<Service1>(form, "service").Url = "http://127.0.0.1:9/Service1.asmx";
                string log = Click(form, "mnuUpload");
                Assert.Contains("Retrying...", log);
                Assert.Contains("Error: StartUpload failed with -99", log);
                }

            // The .dmt is kept in send because it was never uploaded.
            Assert.True(File.Exists(Dir + "send/1.dmt"));
            }

        [Fact]
        public void DownloadFetchesThePendingObjectIntoRecv()
            {
            INIFile ini = WorldPro("A1B2C3", "U000042", "1");
            string pending = this.Pending("U000042", "small.txt", "small");
            byte[] big = new byte[40000];
            new Random(2).NextBytes(big);
            File.WriteAllBytes(Path.Combine(pending, "big.bin"), big);
            using (frmMain form = new frmMain())
                {
                Assert.Contains("Downloaded 2 files", Click(form, "mnuDownload"));
                }

            Assert.Equal(big, File.ReadAllBytes(Dir + "Recv/big.bin"));
            Assert.Equal("small", File.ReadAllText(Dir + "Recv/small.txt"));
            Assert.False(Directory.Exists(pending));
            // The client must set ODTRIGGER wDate to three days ahead in yyyyMMdd form.
            Assert.Equal(DateTime.Now.AddDays(3).ToString("yyyyMMdd"), ini.Read("ODTRIGGER", "wDate"));
            }

        [Fact]
        public void DownloadKeepsOutAFileWithAWrongHashOrANameOutsideRecv()
            {
            WorldPro("A1B2C3", "U000043", "1");
            string pending = this.Pending("U000043", "bad.txt", "bad");
            using (frmMain form = new frmMain())
                {
                // BuildRequest and DownloadFile are private, so they are called by reflection with
                // a header built by hand to feed bad entries.
                object req = typeof(frmMain).GetMethod("BuildRequest", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { "U000043" });
                ObjectHdr obj = new ObjectHdr();
                obj.Name = "update1";
                obj.Files = new[] { new FileHdr(), new FileHdr() };
                obj.Files[0].FileName = "bad.txt";
                // This cannot equal the MD5 of the file's bytes, so the hash check must refuse the
                // file.
                obj.Files[0].Hash = "00-00";
                // This name climbs out of Recv; its Hash is left null, and the name alone must get
                // it refused.
                obj.Files[1].FileName = "../bad.txt";
                MethodInfo download = typeof(frmMain).GetMethod("DownloadFile", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.False((bool)download.Invoke(form, new[] { req, obj, 0 }));
                Assert.False((bool)download.Invoke(form, new[] { req, obj, 1 }));
                string log = Field<TextBox>(form, "txtStatus").Text;
                Assert.Contains("Download MD5 mismatch", log);
                Assert.Contains("Download: invalid file name ../bad.txt", log);
                }

            Assert.False(File.Exists(Dir + "Recv/bad.txt"));
            Assert.True(File.Exists(Path.Combine(pending, "bad.txt")));
            }

        [Fact]
        public void DownloadInMode0GivesUpWhenTheUserDoesNotAnswer()
            {
            // Mode 0 makes the client ask before downloading; no one answers in a test, so nothing
            // may be fetched.
            WorldPro("A1B2C3", "U000044", "0");
            string pending = this.Pending("U000044", "asked.txt", "asked");
            using (frmMain form = new frmMain())
                {
                Assert.Contains("User Failed to Respond to 'Accept Download?' request", Click(form, "mnuDownload"));
                }

            Assert.False(File.Exists(Dir + "Recv/asked.txt"));
            Assert.True(File.Exists(Path.Combine(pending, "asked.txt")));
            }

        [Fact]
        public void ExitClosesTheWindow()
            {
            // No using block: Exit must close the shown form, and Close disposes a form shown with
            // Show, which IsDisposed confirms.
            frmMain form = new frmMain();
            form.Show();
            Click(form, "mnuExit");
            Assert.True(form.IsDisposed);
            }

        [Fact]
        public void StartedWithoutArgumentsItRunsTheRoundAndCloses()
            {
            string dir = Path.Combine(this.standIn.Data, "client");
            Directory.CreateDirectory(dir + "/send");
            // The built executable, libraries and config, which carries the service Url the proxy
            // reads, are copied so the client runs in a folder of its own with its own
            // worldpro.ini and send folder.
            foreach (string file in new[] { "*.exe", "*.dll", "*.config" }.SelectMany(p => Directory.GetFiles(Path.Combine(StandIn.Repo, "src/bin/Debug/net48"), p)))
                {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
                }

            File.Copy(Path.Combine(StandIn.Repo, "stubs/worldpro.ini"), dir + "/worldpro.ini");
            File.WriteAllText(dir + "/send/1.dmt", "round");
            ProcessStartInfo start = new ProcessStartInfo("mono", "wxmClient.exe");
            start.WorkingDirectory = dir;
            start.UseShellExecute = false;
            // The test fails unless the client finishes its round and exits within 120000 ms.
            Assert.True(Process.Start(start).WaitForExit(120000));

            string log = File.ReadAllText(dir + "/wxmClient.log");
            string user = new INIFile(dir + "/worldpro.ini").Read("ASYNC", "User");
            // The NewUser line must name the user the client wrote back into its worldpro.ini.
            foreach (string step in new[] { "Connection Test Successful", "NewUser for account A1B2C3 is " + user, "Check In succesful", "Upload Successful", "Downloaded 0 files" })
                {
                Assert.Contains(step, log);
                }

            Assert.True(File.Exists(Path.Combine(this.standIn.Data, user, "checkin")));
            Assert.Empty(Directory.GetFiles(dir + "/send"));
            Assert.Contains(Directory.GetFiles(Path.Combine(this.standIn.Data, "inetpub/ftproot/mailups")), f => File.ReadAllText(f) == "round");
            }
        }
    }
