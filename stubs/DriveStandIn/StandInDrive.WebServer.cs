// Part of the stand-in for AC30 drives (see Program.cs): the drive's web server on port 8080, which
// DriveParameterService talks to. It writes its JSON with the service's own info classes, so that
// the shape is the one the service reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using HttpProjectArchiveSvc;
using ProjectArchiveSvc;

namespace DriveStandIn
{
    public partial class StandInDrive
    {
        private const int WEB_SERVER_PORT = 8080;
        /// <summary>
        /// The drive answers at most this many numbers in one get_params.json request.
        /// </summary>
        private const int MAX_NUMBERS_PER_REQUEST = 30;

        private HttpListener webServer;

        /// <summary>
        /// The drive's parameter values by tag; a value changes only when it is set.
        /// </summary>
        private readonly Dictionary<long, string> parameterValues = StandInParameter.Table.ToDictionary(p => p.Tag, p => p.Value);

        partial void StartWebServer()
        {
            webServer = new HttpListener();
            webServer.Prefixes.Add("http://" + IpAddress + ":" + WEB_SERVER_PORT + "/");
            webServer.Start();
            HttpListener listener = webServer;
            new Thread(() => Serve(listener)) { IsBackground = true, Name = Name + " web server" }.Start();
        }

        partial void StopWebServer()
        {
            // Closing the listener frees the port and ends Serve.
            if (webServer != null)
            {
                webServer.Close();
                webServer = null;
            }
        }

        /// <summary>
        /// Answers one request at a time until the listener is closed.
        /// </summary>
        private void Serve(HttpListener listener)
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Answer(context);
                }
                catch (Exception)
                {
                    // A client that went away ends only its own request.
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            string body = null, contentType = "text/plain";

            switch (context.Request.Url.AbsolutePath)
            {
                case "/z:/get_params.json":
                    // n0, n1, ... in order: tag + 20000 asks for name info, tag + 10000 for the
                    // value with the drive's time stamp; a number below 10000 is no parameter.
                    var numbers = new List<long>();
                    long number;
                    for (int i = 0; i < MAX_NUMBERS_PER_REQUEST && long.TryParse(query["n" + i], out number); i++)
                    {
                        numbers.Add(number);
                    }
                    body = new JavaScriptSerializer().Serialize(numbers.Count > 0 && numbers.All(n => n >= 20000) ? (object)GetNameInfos(numbers) : GetValueInfos(numbers));
                    contentType = "application/json";
                    break;

                case "/z:/restricted/parameters.act":
                    // V{tag}={value} stores the value of a tag that the drive has.
                    foreach (string key in query.AllKeys.Where(k => k != null && k.StartsWith("V")))
                    {
                        long tag;
                        if (long.TryParse(key.Substring(1), out tag) && parameterValues.ContainsKey(tag))
                        {
                            parameterValues[tag] = query[key];
                        }
                    }
                    body = "OK";
                    break;

                case "/z:/menus.xml":
                    body = StandInParameter.MenusXml();
                    contentType = "text/xml";
                    break;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "Not found");
            context.Response.StatusCode = body == null ? 404 : 200;
            context.Response.ContentType = contentType;
            // Without a length and with keep-alive, Mono's client waits on every reply.
            context.Response.KeepAlive = false;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private ParameterNameInfoCollection GetNameInfos(List<long> numbers)
        {
            var collection = new ParameterNameInfoCollection();
            foreach (long number in numbers)
            {
                StandInParameter parameter = StandInParameter.Table.FirstOrDefault(p => p.Tag == number - 20000);
                collection.ParameterList.Add(parameter == null
                    ? ParameterNameInfoCollection.GetInvalidParameter(number - 20000)
                    : new ParameterNameInfo { PNO = parameter.Tag, Name = parameter.Name, Units = parameter.Units ?? string.Empty, Type = parameter.Type, EnumValues = (parameter.EnumNames ?? new string[0]).ToList() });
            }
            return collection;
        }

        private ParameterValueInfoCollection GetValueInfos(List<long> numbers)
        {
            var collection = new ParameterValueInfoCollection();
            foreach (long number in numbers)
            {
                long tag = number - 10000;
                StandInParameter parameter = StandInParameter.Table.FirstOrDefault(p => p.Tag == tag);
                if (parameter == null)
                {
                    collection.ParameterList.Add(ParameterValueInfoCollection.GetInvalidParameter(tag));
                    continue;
                }

                var valueInfo = new ParameterValueInfo { Value = parameterValues[tag] };
                int index;
                if (parameter.EnumNames != null && int.TryParse(valueInfo.Value, out index) && index >= 0 && index < parameter.EnumNames.Length)
                {
                    valueInfo.Eng = parameter.EnumNames[index];
                }
                valueInfo.SetTimeStamp(Now);
                collection.ParameterList.Add(valueInfo);
            }
            return collection;
        }
    }
}
