// Stand-in host for the client's web service: serves this folder's Service1.asmx on 127.0.0.1 through Mono's ASP.NET.
// Usage: mono bin/wxmStub.exe PORT DATAFOLDER
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace wxmStub
    {
    public class Host : MarshalByRefObject
        {
        public static string DataDir;

        static void Main(string[] args)
            {
            string site = Path.GetDirectoryName(Path.GetDirectoryName(typeof(Host).Assembly.Location));
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
            host.Start(Directory.CreateDirectory(args[1]).FullName);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("Serving {0} on port {1}, data in {2}", site, args[0], args[1]);
            while (true)
                {
                HttpListenerContext ctx = listener.GetContext();
                MemoryStream input = new MemoryStream();
                ctx.Request.InputStream.CopyTo(input);
                int status;
                string type;
                byte[] output = host.Process(ctx.Request.HttpMethod, ctx.Request.Url.AbsolutePath.TrimStart('/'), ctx.Request.ContentType, ctx.Request.Headers["SOAPAction"], input.ToArray(), out status, out type);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type;
                ctx.Response.OutputStream.Write(output, 0, output.Length);
                ctx.Response.Close();
                }
            }

        public override object InitializeLifetimeService()
            {
            return null;
            }

        // in ASP.NET's domain
        public void Start(string dataDir)
            {
            DataDir = dataDir;
            }

        // in ASP.NET's domain
        public byte[] Process(string verb, string page, string contentType, string soapAction, byte[] body, out int status, out string type)
            {
            Worker worker = new Worker(verb, page, contentType, soapAction, body);
            HttpRuntime.ProcessRequest(worker);
            worker.Done.WaitOne();
            status = worker.Status;
            type = worker.Type;
            return worker.Output.ToArray();
            }
        }

    class Worker : SimpleWorkerRequest
        {
        public readonly ManualResetEvent Done = new ManualResetEvent(false);
        public readonly MemoryStream Output = new MemoryStream();
        public int Status = 200;
        public string Type;
        private string verb, contentType, soapAction;
        private byte[] body;

        public Worker(string verb, string page, string contentType, string soapAction, byte[] body) : base(page, string.Empty, TextWriter.Null)
            {
            this.verb = verb;
            this.contentType = contentType;
            this.soapAction = soapAction;
            this.body = body;
            }

        public override string GetHttpVerbName()
            {
            return this.verb;
            }

        public override string GetKnownRequestHeader(int index)
            {
            return index == HeaderContentType ? this.contentType : index == HeaderContentLength ? this.body.Length.ToString() : null;
            }

        public override string[][] GetUnknownRequestHeaders()
            {
            return this.soapAction == null ? null : new[] { new[] { "SOAPAction", this.soapAction } };
            }

        public override byte[] GetPreloadedEntityBody()
            {
            return this.body;
            }

        public override bool IsEntireEntityBodyIsPreloaded()
            {
            return true;
            }

        public override void SendStatus(int statusCode, string statusDescription)
            {
            this.Status = statusCode;
            }

        public override void SendKnownResponseHeader(int index, string value)
            {
            if (index == HeaderContentType)
                {
                this.Type = value;
                }
            }

        public override void SendResponseFromMemory(byte[] data, int length)
            {
            this.Output.Write(data, 0, length);
            }

        public override void EndOfRequest()
            {
            this.Done.Set();
            }
        }
    }
