// Stand-in for the client's web service: the web methods its proxy calls, on the data folder given to Host.
// Users are folders of the data folder (with the account that asked for them and their last check-in);
// a pending object is a folder of files under its user's folder; uploads go to the server folders the client names, mapped into the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Web.Configuration;
using System.Web.Services;
using NorleRio;
using wxmClient.com.dortanex.ups;

namespace wxmStub
    {
    [WebService(Namespace = "http://tempuri.org/")]
    public class Service1 : WebService
        {
        const int BlockSize = 16384;

        // open uploads by handle: the file, its final extension and the next block expected; null once closed
        static readonly List<Upload> uploads = new List<Upload>();

        class Upload
            {
            public string Path, Ext;
            public int Seq;
            }

        static string Data(params string[] parts)
            {
            return Path.Combine(Host.DataDir, Path.Combine(parts));
            }

        static bool Valid(Request req)
            {
            return req.UName == WebConfigurationManager.AppSettings["UName"] && req.Pass == WebConfigurationManager.AppSettings["Pass"];
            }

        static string FirstObject(Request req)
            {
            return Directory.Exists(Data(req.Account)) ? Directory.GetDirectories(Data(req.Account)).OrderBy(d => d).FirstOrDefault() : null;
            }

        [WebMethod]
        public bool Test(Request req)
            {
            return Valid(req);
            }

        [WebMethod]
        public string NewUser(Request req)
            {
            if (!Valid(req))
                {
                return string.Empty;
                }

            int n = 0;
            string user;
            do
                {
                user = "U" + (++n).ToString("D6");
                }
            while (Directory.Exists(Data(user)));
            Directory.CreateDirectory(Data(user));
            File.WriteAllText(Data(user, "account"), req.Account);
            return user;
            }

        [WebMethod]
        public CheckInResponse CheckIn(Request req, CheckInInfo info)
            {
            string account = Data(info.User, "account");
            CheckInResponse resp = new CheckInResponse();
            resp.Success = Valid(req) && info.User.Length > 0 && File.Exists(account) && File.ReadAllText(account) == req.Account;
            if (resp.Success)
                {
                File.WriteAllLines(Data(info.User, "checkin"), new[] { DateTime.Now.ToString("s"), info.AType, info.User, info.Version, info.WinxmitVersion, info.MailboxId });
                }

            return resp;
            }

        [WebMethod]
        public int StartUploadEx(Request req, string fn, string dest, string ext)
            {
            if (!Valid(req))
                {
                return -1;
                }

            string dir = Data(dest.Substring(dest.IndexOf(':') + 1).Replace('\\', '/').Trim('/'));
            Directory.CreateDirectory(dir);
            Upload up = new Upload { Path = Path.Combine(dir, fn), Ext = ext };
            File.Create(up.Path).Close();
            uploads.Add(up);
            return uploads.Count - 1;
            }

        [WebMethod]
        public int UploadBlock(Request req, int handle, int seq, ushort crc, bool isLast, byte[] data)
            {
            Upload up = handle >= 0 && handle < uploads.Count ? uploads[handle] : null;
            if (up == null || seq != up.Seq)
                {
                return -2;
                }

            if (CRC16.CRC16_ccitt(data, 0, data.Length) != crc)
                {
                return -3;
                }

            using (FileStream fs = new FileStream(up.Path, FileMode.Append))
                {
                fs.Write(data, 0, data.Length);
                }

            up.Seq++;
            if (isLast)
                {
                string final = Path.ChangeExtension(up.Path, up.Ext);
                File.Delete(final);
                File.Move(up.Path, final);
                uploads[handle] = null;
                }

            return 1;
            }

        [WebMethod]
        public ObjectHdr CheckForObject(Request req)
            {
            string dir = FirstObject(req);
            if (dir == null)
                {
                return null;
                }

            ObjectHdr obj = new ObjectHdr();
            obj.Name = Path.GetFileName(dir);
            obj.Files = Directory.GetFiles(dir).OrderBy(f => f).Select(f => new FileHdr { FileName = Path.GetFileName(f), Hash = BitConverter.ToString(MD5.Create().ComputeHash(File.ReadAllBytes(f))) }).ToArray();
            return obj;
            }

        // mode is the block to send; it comes back as the next one, -1 once all is sent, -2 when the file can't be read
        [WebMethod]
        public byte[] GetFileBlock(Request req, FileHdr file, ref int mode, out int readcnt)
            {
            byte[] block = new byte[BlockSize];
            readcnt = 0;
            try
                {
                using (FileStream fs = File.OpenRead(Path.Combine(FirstObject(req), file.FileName)))
                    {
                    fs.Position = (long)mode * BlockSize;
                    readcnt = fs.Read(block, 0, BlockSize);
                    mode = readcnt > 0 ? mode + 1 : -1;
                    }
                }
            catch (Exception)
                {
                mode = -2;
                }

            Array.Resize(ref block, readcnt);
            return block;
            }

        [WebMethod]
        public bool AckFile(Request req, ObjectHdr obj, FileHdr file)
            {
            string dir = Data(req.Account, obj.Name);
            File.Delete(Path.Combine(dir, file.FileName));
            if (Directory.GetFiles(dir).Length == 0)
                {
                Directory.Delete(dir);
                }

            return true;
            }
        }
    }
