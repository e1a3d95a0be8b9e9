/*
 * A SOAP client proxy and the data classes it exchanges, serialized as XML in the tempuri.org
 * namespace. Each method packs its arguments into an object array in parameter order and hands it
 * to SoapHttpClientProtocol.Invoke under the operation's name, then casts element 0 of the results
 * to the return type. The endpoint is read from app settings once, when the proxy is constructed,
 * and can be reassigned afterwards.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace wxmClient.com.dortanex.ups
    {
    /// <summary>
    /// The web service's proxy, document/literal SOAP; its Url comes from App.config.
    /// </summary>
    [WebServiceBinding(Name = "Service1Soap", Namespace = "http://tempuri.org/")]
    public class Service1 : SoapHttpClientProtocol
        {
        public Service1()
            {
            // AppSettings gives null for an absent key, so without the setting the caller must
            // assign Url before any call.
            this.Url = System.Configuration.ConfigurationManager.AppSettings["wxmClient_com_dortanex_ups_Service1"];
            }

        [SoapDocumentMethod("http://tempuri.org/Test")]
        public bool Test(Request req)
            {
            return (bool)this.Invoke("Test", new object[] { req })[0];
            }

        [SoapDocumentMethod("http://tempuri.org/NewUser")]
        public string NewUser(Request req)
            {
            return (string)this.Invoke("NewUser", new object[] { req })[0];
            }

        [SoapDocumentMethod("http://tempuri.org/CheckIn")]
        public CheckInResponse CheckIn(Request req, CheckInInfo info)
            {
            return (CheckInResponse)this.Invoke("CheckIn", new object[] { req, info })[0];
            }

        [SoapDocumentMethod("http://tempuri.org/StartUploadEx")]
        public int StartUploadEx(Request req, string fn, string dest, string ext)
            {
            return (int)this.Invoke("StartUploadEx", new object[] { req, fn, dest, ext })[0];
            }

        [SoapDocumentMethod("http://tempuri.org/UploadBlock")]
        public int UploadBlock(Request req, int handle, int seq, ushort crc, bool isLast, byte[] data)
            {
            return (int)this.Invoke("UploadBlock", new object[] { req, handle, seq, crc, isLast, data })[0];
            }

        [SoapDocumentMethod("http://tempuri.org/CheckForObject")]
        public ObjectHdr CheckForObject(Request req)
            {
            return (ObjectHdr)this.Invoke("CheckForObject", new object[] { req })[0];
            }

        [SoapDocumentMethod("http://tempuri.org/GetFileBlock")]
        public byte[] GetFileBlock(Request req, FileHdr file, ref int mode, out int readcnt)
            {
            // mode is sent in as the ref argument's current value.
            object[] results = this.Invoke("GetFileBlock", new object[] { req, file, mode });
            // Invoke returns the return value first and then the ref and out values in parameter
            // order: results[0] is the block, results[1] the updated mode, results[2] the count
            // read.
            mode = (int)results[1];
            readcnt = (int)results[2];
            return (byte[])results[0];
            }

        [SoapDocumentMethod("http://tempuri.org/AckFile")]
        public bool AckFile(Request req, ObjectHdr obj, FileHdr file)
            {
            return (bool)this.Invoke("AckFile", new object[] { req, obj, file })[0];
            }
        }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class Request
        {
        public string Account;
        public string UName;
        public string Pass;
        }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class CheckInInfo
        {
        public string AType;
        public string User;
        public string Version;
        public string MailboxId;
        public string WinxmitVersion;
        }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class CheckInResponse
        {
        public bool Success;
        }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class ObjectHdr
        {
        /// <summary>
        /// The client passes this header and each FileHdr of Files back to GetFileBlock and
        /// AckFile.
        /// </summary>
        public string Name;
        public FileHdr[] Files;
        }

    [XmlType(Namespace = "http://tempuri.org/")]
    public class FileHdr
        {
        public string FileName;
        public string Hash;
        }
    }
