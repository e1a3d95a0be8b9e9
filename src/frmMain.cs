/*
 * Drives a desktop client's exchanges with a remote web service through one shared service proxy,
 * and writes progress both to a log file and to the status text box. At load the form notes its
 * assembly file version and creates the local receive folders, then starts a short timer; unless
 * an argument containing "i" is passed, that timer runs a connection test, gets a new user from
 * the service if the ini file's ASYNC User is empty or contains "_", then runs check-in, upload
 * and download, and a 5-second exit timer closes the application. The menu handlers can also run
 * each step by hand. Settings are read from and written to the application's ini file, and each
 * step looks up the account and user there itself rather than sharing them through fields.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using NorleRio;
using wxmClient.com.dortanex.ups;

namespace wxmClient
    {
    public partial class frmMain : Form
        {
        /// <summary>
        /// Assembly file version found in frmMain_Load; it goes into the window title and into each
        /// check-in as WinxmitVersion.
        /// </summary>
        string FileVers = string.Empty;
        /// <summary>
        /// Paths relative to MessLog.ApplicationPath(); downloads are built in the Working folder
        /// as .tmp files and moved to Recv only after the MD5 check and the server ack succeed.
        /// </summary>
        public const string LOCAL_SENDDIR = @"Send/";
        public const string LOCAL_RECVDIR = @"Recv/";
        public const string LOCAL_TEMPRECVDIR = @"Recv/Working/";

        /// <summary>
        /// Every line passed to Log goes here as well as to the status box.
        /// </summary>
        NorleRio.MessLog messLog = new MessLog(@"wxmClient.log");

        /// <summary>
        /// One proxy instance serves every web call the form makes, from both the menus and the
        /// startup sequence.
        /// </summary>
        com.dortanex.ups.Service1 service = new wxmClient.com.dortanex.ups.Service1();

        public frmMain()
            {
            InitializeComponent();
            }

        /// <summary>
        /// Last value passed to ForceCallBack, kept so a caller can put the previous setting back.
        /// </summary>
        bool CurrentCB = false;

        /// <summary>
        /// Writes ODTRIGGER Offset as 0 when Enable is true and -1 when false, records the new
        /// state and returns the state from before the call. DownloadFile uses that return value to
        /// restore the setting after a successful file.
        /// </summary>
        private bool ForceCallBack(bool Enable)
            {
            bool Result = CurrentCB;
            int val = Enable ? 0 : -1;
            SetOneIni("ODTRIGGER", "Offset", val);
            this.CurrentCB = Enable;
            return Result;
            }

        /// <summary>
        /// Each call opens the ini file afresh and writes one key; the int overload stores the
        /// number as decimal text.
        /// </summary>
        private void SetOneIni(string sec, string key, int val)
            {
            INIFile ini = new INIFile(MessLog.ApplicationPath() + "worldpro.ini");
            ini.Write(sec, key, val.ToString());
            }
        private void SetOneIni(string sec, string key, string val)
            {
            INIFile ini = new INIFile(MessLog.ApplicationPath() + "worldpro.ini");
            ini.Write(sec, key, val);
            }

        /// <summary>
        /// Reads one key and parses it with int.TryParse; the result is whatever TryParse leaves in
        /// tmp.
        /// </summary>
        private int GetOneIni(string sec, string key, int val)
            {
            INIFile ini = new INIFile(MessLog.ApplicationPath() + "worldpro.ini");
            string str = ini.Read(sec, key);
            int tmp = val;
            int.TryParse(str, out tmp);
            return tmp;
            }

        /// <summary>
        /// Same parse as the overload above but reuses an INIFile the caller has already opened, so
        /// several keys can be read from one instance.
        /// </summary>
        private int GetOneIni(INIFile ini, string sec, string key, int val)
            {
            string str = ini.Read(sec, key);
            int tmp = 0;
            int.TryParse(str, out tmp);
            return tmp;
            }

        /// <summary>
        /// Every service call takes one of these; it carries the account (or user) given by the
        /// caller plus the fixed service user name and password.
        /// </summary>
        private wxmClient.com.dortanex.ups.Request BuildRequest(string acctno)
            {
            wxmClient.com.dortanex.ups.Request Req = new wxmClient.com.dortanex.ups.Request();
            Req.Account = acctno;
            Req.UName = "SERVICE_USER_NAME";
            Req.Pass = "SERVICE_PASSWORD";
            return Req;
            }

        /// <summary>
        /// Collects the values the service's CheckIn needs, mostly from the ini file. An empty user
        /// means the stored ASYNC User is sent; mnuNewAccount passes the newly issued user instead,
        /// because that one has not been saved yet.
        /// </summary>
        private wxmClient.com.dortanex.ups.CheckInInfo BuildCheckIn(string user)
            {
            wxmClient.com.dortanex.ups.CheckInInfo Info = new wxmClient.com.dortanex.ups.CheckInInfo();
            INIFile ini = new INIFile(MessLog.ApplicationPath() + "worldpro.ini");
            // Mode 0 gives AType "C"; any other value, such as 1 or 2, gives "E". The same Mode
            // key decides in DownloadAll whether the user is asked before a download.
            int mode = this.GetOneIni(ini, "System settings", "Mode", 0);
            Info.AType = mode == 0 ? "C" : "E";
            if (user == string.Empty)
                {
                Info.User = ini.Read("ASYNC", "User");
                }
            else
                {
                Info.User = user;
                }

            Info.Version = ini.Read("System settings", "EXE Version");
            Info.MailboxId = ini.Read("ASYNC", "MailboxID");
            Info.WinxmitVersion = this.FileVers;
            return Info;
            }

        private wxmClient.com.dortanex.ups.CheckInInfo BuildCheckIn()
            {
            return BuildCheckIn(string.Empty);
            }


        /// <summary>
        /// Every status message passes through here, so the log file and the text box hold the same
        /// lines.
        /// </summary>
        void Log(string mess)
            {
            this.messLog.Flush(mess);
            this.txtStatus.AppendText(mess + "\r\n");
            // The web calls run on the UI thread, so pumping messages here lets the text box
            // repaint during long transfers; it also lets timer ticks and clicks run in the middle
            // of an operation, which is why each menu handler disables its own item while it
            // works.
            Application.DoEvents();
            }

        void Log(string mess, params object[] args)
            {
            Log(string.Format(mess, args));
            }

        /// <summary>
        /// Sends one local file to the service in 30000-byte blocks and returns true only when
        /// every block is acknowledged with 1. StartUploadEx first returns a handle (negative means
        /// failure) that each UploadBlock call repeats with a block sequence number, a CRC-16 of
        /// the block and an is-last flag. When delOnSuccess is set, the local file is deleted after
        /// a successful upload.
        /// </summary>
        private bool UploadOne(string fn, string account, string destFn, string dest, string ext, bool delOnSuccess)
            {
            bool ReturnValue = false;
            FileStream stream = null;
            DateTime timing = DateTime.Now;
            try
                {
                // If the file can't be opened the failure is logged, stream stays null and the
                // method returns false without contacting the service.
                stream = new FileStream(fn, FileMode.Open, FileAccess.Read);
                }
            catch (Exception ex)
                {
                this.Log("Failed to open {0}, {1}", fn, ex.Message);
                }

            if (stream != null)
                {
                try
                    {
                    this.Log("Starting Upload of {0}", Path.GetFileName(fn));

                    // allocte a buffer of PKTSZ
                    byte[] buff = new byte[30000];
                    bool isLast = false;
                    int seq = 0;
                    wxmClient.com.dortanex.ups.Request Req = this.BuildRequest(account);
                    // With tries starting at 3 and the post-decrement test tries-- >= 0, the loop
                    // allows four attempts (tested values 3, 2, 1, 0) and stops early once a
                    // non-negative handle comes back.
                    int tries = 3;
                    int result = -99;
                    while (tries-- >= 0 && result < 0)
                        {
                        try
                            {
                            // The non-negative result is the upload handle that the block loop
                            // below sends with every block.
                            result = this.service.StartUploadEx(Req, destFn, dest, ext);

                            if (result < 0)
                                {
                                this.Log("Error: StartUpload returned {0}, retrying...", result);
                                }
                            }
                        catch (Exception ex)
                            {
                            this.Log("StartUpload Excp: {0}", ex.Message);
                            this.Log("Retrying...");
                            }
                        }

                    if (result < 0)
                        {
                        this.Log("Error: StartUpload failed with {0}", result);
                        }
                    else
                        {
                        // send the file block by block
                        int blockResult = -99;
                        // Example with a 70000-byte file: reads of 30000, 30000 and 10000 bytes go
                        // out as seq 0, 1 and 2, and only the third is flagged last. A file of
                        // exactly 60000 bytes ends with a zero-length read, so a final empty block
                        // with seq 2 is sent as the last one.
                        do
                            {
                            // read some of the file
                            int len = stream.Read(buff, 0, buff.Length);
                            // The CRC covers only the len bytes just read, so it is computed
                            // before the buffer is shrunk and never includes stale bytes from the
                            // previous block.
                            UInt16 Crc = CRC16.CRC16_ccitt(buff, 0, len);

                            // is this the end of the file, adjust the buffer length
                            isLast = len < buff.Length;
                            if (isLast)
                                {
                                // Only the final block is shortened, so the service receives
                                // exactly len bytes; the loop always ends after a last block, so
                                // the smaller buffer is never read into again.
                                Array.Resize(ref buff, len);
                                }

                            // send the block, retrying on failure
                            tries = 3;
                            blockResult = -99; // some value other than 1
                            // Same four-attempt rule as StartUpload; 1 is the only code treated as
                            // success, and any other code or an exception triggers a retry.
                            while (tries-- >= 0 && blockResult != 1)
                                {
                                try
                                    {
                                    blockResult = this.service.UploadBlock(Req, result, seq, Crc, isLast, buff);
                                    if (blockResult != 1)
                                        {
                                        this.Log("Block error {0} retrying...", blockResult);
                                        }
                                    }
                                catch (Exception ex)
                                    {
                                    this.Log("UploadBlock Excp: {0}", ex.Message);
                                    if (ex.InnerException != null)
                                        {
                                        this.Log("Inner Excp: {0}", ex.InnerException.Message);
                                        }

                                    this.Log("Retrying...");
                                    }
                                }

                            // seq is incremented before logging, so the log numbers blocks from 1
                            // while the sequence sent to the service started at 0.
                            seq++;
                            if (blockResult != 1)
                                {
                                this.Log("Block {0} failed with code {1}", seq, blockResult);
                                }
                            else
                                {
                                this.Log("Block {0} sent", seq);
                                }
                            } while (!isLast && blockResult == 1);

                        // done reading the file
                        stream.Close();
                        stream = null;
                        // blockResult is 1 here only if the last block was acknowledged, because
                        // the loop stops at the first block whose retries all fail.
                        if (blockResult == 1)
                            {
                            this.Log("Upload Successful TS: {0}", DateTime.Now.Subtract(timing).TotalSeconds);
                            // normally we delete this temp file when done
                            if (delOnSuccess)
                                {
                                // Only the .dmt uploads pass true here; the settings files are
                                // sent with false and stay on disk.
                                File.Delete(fn);
                                }

                            ReturnValue = true;
                            }
                        else
                            {
                            this.Log("File Upload of {1} Failed! TS: {0}", DateTime.Now.Subtract(timing).TotalSeconds, Path.GetFileName(fn));
                            }
                        }
                    }
                catch (Exception ex)
                    {
                    this.Log("Exception Uploading: {0}", ex.Message);
                    }
                finally
                    {
                    if (stream != null)
                        {
                        stream.Close();
                        }
                    }
                }

            return ReturnValue;
            }

        /// <summary>
        /// Runs the upload step: the configuration files go up under the user's name, then each
        /// .dmt file in the send folder is sent and deleted once it succeeds. Any exception, such
        /// as a missing send folder, is logged and ends the step.
        /// </summary>
        private void mnuUpload_Click(object sender, EventArgs e)
            {
            this.mnuUpload.Enabled = false;
            try
                {
                INIFile ini = new INIFile(MessLog.ApplicationPath() + "worldpro.ini");
                string acct = ini.Read("Shipper Information", "UPSAccount");
                // The account from the ini file must be exactly six characters long, or no upload
                // is attempted.
                if (acct.Length != 6)
                    {
                    this.Log("Invalid Shipper in worldpro.ini");
                    }
                else
                    {
                    // get the user account
                    string user = ini.Read("ASYNC", "User");

                    // Without a stored user the configuration files are skipped, but the .dmt
                    // files are still sent.
                    if (user.Length > 0)
                        {
                        // Each configuration file is sent with the name user + ".tmp" together
                        // with its own server folder and extension; the optional files go only if
                        // they exist locally.
                        UploadOne(MessLog.ApplicationPath() + "worldpro.ini", acct, user + ".tmp", @"c:\inetpub\wwwroot\AcctFiles\worldpro\", ".ini", false);
                        string wpsys = MessLog.ApplicationPath() + "wpsystem.ini";
                        if (File.Exists(wpsys))
                            {
                            UploadOne(wpsys, acct, user + ".tmp", @"c:\inetpub\wwwroot\AcctFiles\wpsystem\", ".ini", false);
                            }

                        string shippdbf = MessLog.ApplicationPath() + "shipper.dbf";
                        if (File.Exists(shippdbf))
                            {
                            UploadOne(shippdbf, acct, user + ".tmp", @"c:\inetpub\wwwroot\AcctFiles\shipper\", ".dbf", false);
                            }
                        }

                    // now upload .dmt files from the Send directory under a .tmp name
                    string[] srcFiles = Directory.GetFiles(MessLog.ApplicationPath() + "send", "*.dmt");
                    foreach (string fn in srcFiles)
                        {
                        // Each .dmt file gets a server name made from the account and a timestamp
                        // with hundredths of a second (format yyyyMMddHHmmssff), so files sent in
                        // quick succession differ. The first failed upload stops the loop and
                        // leaves the remaining files for a later run.
                        if (!UploadOne(fn, acct, String.Format("{0}_{1}.tmp", acct, DateTime.Now.ToString("yyyyMMddHHmmssff")), @"c:\inetpub\ftproot\mailups", ".dmt", true))
                            break;
                        }
                    }
                }
            catch (Exception ex)
                {
                this.Log("Excp Upload: {0}", ex.Message);
                }
            finally
                {
                this.mnuUpload.Enabled = true;
                }
            }

        private void mnuExit_Click(object sender, EventArgs e)
            {
            Application.Exit();
            }

        /// <summary>
        /// Checks that the service answers a Test call for the configured account and logs the
        /// elapsed seconds; at startup it is called directly with null arguments.
        /// </summary>
        private void mnuTest_Click(object sender, EventArgs e)
            {
            this.mnuTest.Enabled = false;
            try
                {
                this.Log("Starting Connection Test");
                DateTime timing = DateTime.Now;
                INIFile ini = new INIFile(MessLog.ApplicationPath() + "worldpro.ini");
                string acct = ini.Read("Shipper Information", "UPSAccount");
                if (acct.Length != 6)
                    {
                    this.Log("Invalid Shipper in worldpro.ini");
                    }
                else
                    {
                    com.dortanex.ups.Request Req = this.BuildRequest(acct);
                    bool Res = this.service.Test(Req);
                    if (Res)
                        {
                        this.Log("Connection Test Successful TS: {0}", DateTime.Now.Subtract(timing).TotalSeconds);
                        }
                    else
                        {
                        this.Log("Connection Test returned false TS: {0}", DateTime.Now.Subtract(timing).TotalSeconds);
                        }
                    }
                }
            catch (Exception ex)
                {
                this.Log("Test Failed with exception: {0}", ex.Message);
                }
            finally
                {
                this.mnuTest.Enabled = true;
                }
            }

        /// <summary>
        /// Shows the assembly file version in the title, creates both receive folders
        /// (CreateDirectory also builds Recv for the Working path and does nothing if a folder
        /// already exists), then enables tmrStart so the automatic sequence runs from the message
        /// loop after the form is shown.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
            {
            string filename = System.Reflection.Assembly.GetExecutingAssembly().Location;
            System.Diagnostics.FileVersionInfo info = System.Diagnostics.FileVersionInfo.GetVersionInfo(filename);

            this.FileVers = info.FileVersion;
            this.Text = this.Text + " v" + this.FileVers;

            Directory.CreateDirectory(MessLog.ApplicationPath() + LOCAL_RECVDIR);
            Directory.CreateDirectory(MessLog.ApplicationPath() + LOCAL_TEMPRECVDIR);

            this.tmrStart.Enabled = true;
            }

        /// <summary>
        /// Disables itself first so the sequence runs once. Any argument after the program name
        /// that contains the letter i in any case, such as "-i", sets ignore mode: nothing runs,
        /// the exit timer is not started and the form stays open for manual use.
        /// </summary>
        private void tmrStart_Tick(object sender, EventArgs e)
            {
            this.tmrStart.Enabled = false;
            this.txtStatus.Text = string.Empty;

            // get the command line arguments
            bool IgnoreMode = false;
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
                {
                foreach (string one in args.Skip(1))
                    {
                    if (one.ToLower().Contains("i"))
                        {
                        IgnoreMode = true;
                        }
                    }
                }

            if (!IgnoreMode)
                {
                this.mnuTest_Click(null, null);
                INIFile ini = new INIFile(MessLog.ApplicationPath() + "worldpro.ini");
                string user = ini.Read("ASYNC", "User");
                // An empty user, or one containing "_", triggers a request for a new user;
                // mnuNewAccount_Click writes the new name to the ini file only if its check-in
                // succeeds.
                if (user.Length == 0 || user.Contains("_"))
                    {
                    this.mnuNewAccount_Click(null, null);
                    }

                // get user now it should be assigned
                user = ini.Read("ASYNC", "User");
                // The user is read again because the new-account step may have just stored one; if
                // it is still empty, check-in, upload and download are all skipped.
                if (user.Length > 0)
                    {
                    this.mnuCheckIn_Click(null, null);
                    this.mnuUpload_Click(null, null);
                    this.mnuDownload_Click(null, null);
                    }

                // tmrEnd fires after 5000 ms and closes the application, giving the status box
                // time to stay visible.
                this.tmrEnd.Enabled = true;
                }
            }

        private void tmrEnd_Tick(object sender, EventArgs e)
            {
            this.tmrEnd.Enabled = false;
            Application.Exit();
            }

        /// <summary>
        /// Asks the user to accept a pending download. tmrError is armed for 10 seconds before the
        /// modal box appears; timer ticks still run while the box is open, so an unanswered prompt
        /// ends in tmrError_Tick and the application exits. A No answer returns false and also sets
        /// userDidNotAccept.
        /// </summary>
        private bool UserAccept()
            {
            bool Result = true;
            this.tmrError.Interval = 10000;
            this.tmrError.Enabled = true;
            if (MessageBox.Show("UPS Connect is receiving an update... Accept?", "Important Update", MessageBoxButtons.YesNo, MessageBoxIcon.Information) != System.Windows.Forms.DialogResult.Yes)
                {
                Result = false;
                this.userDidNotAccept = true;
                }

            this.tmrError.Enabled = false;
            return Result;
            }

        /// <summary>
        /// Returns the file's MD5 as BitConverter.ToString formats it, uppercase hex pairs joined
        /// by dashes such as "9E-10-7D-...", so the server's Hash must be in that same form for
        /// DownloadFile's equality test to pass. Any failure is logged and an empty string is
        /// returned.
        /// </summary>
        private string CalcMD5(string fn)
            {
            string Result = string.Empty;
            try
                {
                using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
                    {
                    using (FileStream fileStream = File.OpenRead(fn))
                        Result = BitConverter.ToString(md5.ComputeHash(fileStream));
                    }
                }
            catch (Exception ex)
                {
                this.Log("CalcMD5() excp: {0} Fn: {1}", ex.Message, fn);
                }

            return Result;
            }

        /// <summary>
        /// Resolves both paths and tests whether path lies under folder. The separator added to
        /// baseDir keeps a sibling such as Recv/Working2/a.tmp from matching Recv/Working, and a
        /// server name like "..\..\x.dat" resolves outside the folder and is rejected. Exceptions
        /// from GetFullPath, for example on illegal characters, give false.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
            {
            try
                {
                string full = Path.GetFullPath(path);
                string baseDir = Path.GetFullPath(folder);
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                    baseDir += Path.DirectorySeparatorChar;
                    }

                return full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
                }
            catch (Exception)
                {
                return false;
                }
            }

        /// <summary>
        /// Fetches one file of a server object into a .tmp file under Recv/Working, checks its MD5
        /// against the header's Hash, acknowledges it with AckFile and moves it into Recv under its
        /// real name. Returns true only when all of these steps succeed.
        /// </summary>
        private bool DownloadFile(wxmClient.com.dortanex.ups.Request req, wxmClient.com.dortanex.ups.ObjectHdr obj, int ndx)
            {
            bool Result = false;
            int mode = 0;
            int readcnt;
            // Sets the ODTRIGGER Offset to 0 for the transfer; the earlier state is kept in
            // usedefault and written back after a successful move.
            bool usedefault = ForceCallBack(true);

            // let the user know what we are downloading
            Log("Receiving Object: '{0}' File: {1}", obj.Name, obj.Files[ndx].FileName);

            // make the destination path/filename
            string Fn = string.Format("{0}{1}{2}", MessLog.ApplicationPath(), LOCAL_TEMPRECVDIR, Path.ChangeExtension(obj.Files[ndx].FileName, ".tmp"));
            // The server supplies the file name, so the temp path is checked to stay inside the
            // Working folder before anything is written; "rates.dat", for example, becomes
            // Working/rates.tmp.
            if (!IsInsideFolder(Fn, MessLog.ApplicationPath() + LOCAL_TEMPRECVDIR))
                {
                this.Log("Download: invalid file name {0}", obj.Files[ndx].FileName);
                return Result;
                }
            // did the download progress
            while (mode >= 0)
                {
                // mode is passed by ref, and each call reports through it how the transfer stands:
                // 1 means the first block, -2 a read error, -1 the end, while readcnt gives how
                // many bytes of contents are valid. The loop keeps fetching while mode stays
                // non-negative.
                byte[] contents = this.service.GetFileBlock(req, obj.Files[ndx], ref mode, out readcnt);
                if (mode == -2)
                    {
                    this.Log("Download Error reading file!! {0}", Fn);
                    break;
                    }

                // A leftover temp file from an earlier try is removed before the first block,
                // because every block after it is appended.
                if (mode == 1)
                    {
                    File.Delete(Fn);
                    }

                try
                    {
                    // The file is opened in append mode for each block and closed at once; the
                    // block that arrives with mode -1 is still written before the loop ends.
                    using (FileStream fs = new FileStream(Fn, FileMode.Append, FileAccess.Write))
                        fs.Write(contents, 0, readcnt);
                    }
                catch (Exception ex)
                    {
                    // error it says a file is in the way or some other problem, we stop this
                    this.Log("Download Excp: {0} Fn: {1}", ex.Message, Fn);
                    // -3 marks a local write failure; any mode other than -1 skips the MD5 check
                    // and the move, so the method returns false.
                    mode = -3;
                    break;
                    }
                }

            try
                {
                if (mode == -1)
                    {
                    // calc MD5 on whole download
                    string md5 = CalcMD5(Fn);
                    // A mismatch leaves the .tmp file in Working and sends no ack.
                    if (md5 != obj.Files[ndx].Hash)
                        {
                        this.Log("Download MD5 mismatch Fn: {0}", Fn);
                        }
                    else
                        {
                        // The file is moved into Recv only after the server accepts the ack.
                        if (service.AckFile(req, obj, obj.Files[ndx]))
                            {
                            string dest = string.Format("{0}{1}{2}", MessLog.ApplicationPath(), LOCAL_RECVDIR, obj.Files[ndx].FileName);
                            // The final name also comes from the server, so it gets the same
                            // containment check against the Recv folder.
                            if (!IsInsideFolder(dest, MessLog.ApplicationPath() + LOCAL_RECVDIR))
                                {
                                this.Log("Download: invalid file name {0}", obj.Files[ndx].FileName);
                                return Result;
                                }

                            // File.Move fails if the target exists, so an older copy is deleted
                            // first.
                            if (File.Exists(dest))
                                {
                                File.Delete(dest);
                                }

                            // now move the tmp file to the final file information
                            File.Move(Fn, dest);
                            this.Log("Download: {0} success", obj.Files[ndx].FileName);
                            this.ForceCallBack(usedefault);
                            Result = true;
                            }
                        else
                            {
                            this.Log("Download: {0} Ack failed", obj.Files[ndx].FileName);
                            }
                        }
                    }
                }
            catch (Exception ex)
                {
                this.Log("Download Move Excp: {0}", ex.Message);
                }

            return Result;
            }


        /// <summary>
        /// Asks the service for one pending object for the user and downloads each of its files,
        /// returning how many succeeded. In mode 0 the user must accept first; in other modes the
        /// download goes ahead without asking. An exception from CheckForObject is logged and
        /// counts as having nothing to download.
        /// </summary>
        private int DownloadAll(string user, int mode)
            {
            bool QuestionUser = true;
            // get a request object
            wxmClient.com.dortanex.ups.Request Req = this.BuildRequest(user);

            // start out with no files
            int DnLoaded = 0;

            // ask the UPS host for a pending object
            wxmClient.com.dortanex.ups.ObjectHdr info = null;
            try
                {
                info = service.CheckForObject(Req);
                }
            catch (Exception e)
                {
                Log("CheckForObject Excp: {0}", e.Message);
                }
            if (info != null)
                {
                    bool accept = true;
                    if (mode == 0)
                        {
                        accept = UserAccept();
                        }

                    // userDidNotAccept is also checked because a timeout or an earlier refusal
                    // sets it, and nothing in this form clears it afterwards.
                    if (accept && !this.userDidNotAccept)
                        {
                        for (int i = 0; i < info.Files.Length; i++)
                            {
                            if (this.DownloadFile(Req, info, i))
                                {
                                DnLoaded++;
                                }
                            }
                        }
                    
                }

            if (QuestionUser)
                {
                // Stores ODTRIGGER wDate as today plus three days in yyyyMMdd form, whether or not
                // anything was downloaded.
                this.SetOneIni("ODTRIGGER", "wDate", DateTime.Now.AddDays(3).ToString("yyyyMMdd"));
                }
            // return the number of downloaded files
            return DnLoaded;
            }


        /// <summary>
        /// Runs the download step for the stored user; when the user declined or did not answer the
        /// prompt, the file count is not logged.
        /// </summary>
        private void mnuDownload_Click(object sender, EventArgs e)
            {
            this.mnuDownload.Enabled = false;
            try
                {
                this.Log("Starting Download");
                INIFile ini = new INIFile(MessLog.ApplicationPath() + "worldpro.ini");
                string ups_user_name = ini.Read("ASYNC", "User");
                int mode = this.GetOneIni("System settings", "Mode", 0);
                if (ups_user_name.Length == 0)
                    {
                    this.Log("Download Invalid User in worldpro.ini");
                    }
                else
                    {
                    int dn = this.DownloadAll(ups_user_name, mode);
                    if (!userDidNotAccept)
                        {
                        this.Log("Downloaded {0} files", dn);
                        }
                    }
                }
            catch (Exception ex)
                {
                this.Log("Excp Download: " + ex.Message);
                }
            finally
                {
                this.mnuDownload.Enabled = true;
                }
            }

        private void toolStripMenuItem1_Click(object sender, EventArgs e)
            {

            }

        /// <summary>
        /// Asks the service for a new user name under the six-character account, checks in with
        /// that name, and stores it as ASYNC User only if the check-in reports success.
        /// </summary>
        private void mnuNewAccount_Click(object sender, EventArgs e)
            {
            this.mnuNewAccount.Enabled = false;
            INIFile ini = null;
            try
                {
                ini = new INIFile(MessLog.ApplicationPath() + "worldpro.ini");
                string acct = ini.Read("Shipper Information", "UPSAccount");
                if (acct.Length != 6)
                    {
                    this.Log("Invalid Shipper in worldpro.ini");
                    }
                else
                    {
                    com.dortanex.ups.Request Req = this.BuildRequest(acct);
                    string response = this.service.NewUser(Req);
                    // An empty reply means the service issued no user, and nothing is changed.
                    if (response.Length > 0)
                        {
                        com.dortanex.ups.CheckInInfo Info = this.BuildCheckIn(response);
                        com.dortanex.ups.CheckInResponse resp = this.service.CheckIn(Req, Info);
                        if (resp.Success)
                            {
                            ini.Write("ASYNC", "User", response);
                            this.Log("NewUser for account {0} is {1}", acct, response);
                            }
                        else
                            {
                            this.Log("CheckIn() failed account {0} user {1}", acct, response);
                            }
                        }
                    else
                        {
                        this.Log("NewUser() failed to return an account");
                        }
                    }
                }
            catch (Exception ex)
                {
                this.Log("Excp Download: " + ex.Message);
                }
            finally
                {
                this.mnuNewAccount.Enabled = true;
                }
            }

        /// <summary>
        /// Set when the update prompt is refused or times out; DownloadAll then skips downloading
        /// and mnuDownload_Click leaves out the count line.
        /// </summary>
        bool userDidNotAccept = false;

        /// <summary>
        /// Fires only when the prompt from UserAccept has stayed unanswered for 10 seconds, and
        /// ends the application from within that prompt.
        /// </summary>
        private void tmrError_Tick(object sender, EventArgs e)
            {
            this.Log("User Failed to Respond to 'Accept Download?' request");
            this.tmrError.Enabled = false;
            this.userDidNotAccept = true;
            Application.Exit();
            }

        /// <summary>
        /// Reports this client's details to the service for the stored user; it needs a
        /// six-character account and a user of at least seven characters.
        /// </summary>
        private void mnuCheckIn_Click(object sender, EventArgs e)
            {
            this.mnuCheckIn.Enabled = false;
            INIFile ini = null;
            try
                {
                this.Log("Starting Check In");
                ini = new INIFile(MessLog.ApplicationPath() + "worldpro.ini");
                string acct = ini.Read("Shipper Information", "UPSAccount");
                string user = ini.Read("ASYNC", "User");
                if (acct.Length != 6)
                    {
                    this.Log("Invalid Shipper in worldpro.ini");
                    }
                else if (user.Length < 7)
                    {
                    this.Log("Invalid User in worldpro.ini");
                    }
                else
                    {
                    wxmClient.com.dortanex.ups.Request Req = this.BuildRequest(acct);
            
                    // The user is passed explicitly, so BuildCheckIn sends this value rather than
                    // reading the ini file again.
                    com.dortanex.ups.CheckInInfo Info = this.BuildCheckIn(user);
                    com.dortanex.ups.CheckInResponse resp = this.service.CheckIn(Req, Info);

                    if (resp.Success)
                        {
                        this.Log("Check In succesful for account {0}", acct);
                        }
                    else
                        {
                        this.Log("CheckIn() failed account {0} user {1}", acct, user);
                        }
                    }
                }
            catch (Exception ex)
                {
                this.Log("Excp Download: " + ex.Message);
                }
            finally
                {
                this.mnuCheckIn.Enabled = true;
                }
            }

        }
    }
