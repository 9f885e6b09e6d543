// Stand-in for WNMP Light's update server, which cannot be had here: an HttpListener on a loopback
// prefix that reads the posted form (APP_VERSION, PC_NAME) and answers, as JSON in ServerUpdate's
// shape, the latest version and download URL it was given when it started.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Web;
using System.Web.Script.Serialization;

namespace WNMPLight.Stubs
{
    public class UpdateServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string answer;

        public UpdateServer(string prefix, double version, string url)
        {
            answer = new JavaScriptSerializer().Serialize(new ServerUpdate { Version = version, Url = url });
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                {
                    body = reader.ReadToEnd();
                }
                bool valid = HttpUtility.ParseQueryString(body)["APP_VERSION"] != null;
                context.Response.StatusCode = valid ? 200 : 400;
                using (StreamWriter writer = new StreamWriter(context.Response.OutputStream))
                {
                    writer.Write(valid ? answer : "APP_VERSION missing");
                }
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
