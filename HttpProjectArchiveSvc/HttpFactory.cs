using System;
using System.Net;

namespace HttpProjectArchiveSvc
{
    /// <summary>
    /// Makes the HTTP requests that the services send to a drive's web server.
    /// </summary>
    public static class HttpFactory
    {
        /// <summary>
        /// A GET request for the given address, e.g. a drive's get_params.json or menus.xml.
        /// </summary>
        public static HttpWebRequest CreateGet(Uri uri)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = "GET";
            return request;
        }
    }
}
