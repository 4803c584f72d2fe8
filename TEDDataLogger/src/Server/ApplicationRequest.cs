/*
 * Serves dash.html as text/html for any request whose text contains /DASH, ignoring case.
 */
using System;

namespace TEDDataLogger.Server
{
    public class ApplicationRequest : StaticFileRequest
    {
        public ApplicationRequest()
            : base("dash.html", "text/html")
        {
        }

        public static bool isHandler(string sRequest)
        {
            return sRequest.ToUpper().Contains("/DASH");
        }
    }
}
