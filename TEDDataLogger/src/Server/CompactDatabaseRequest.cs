/*
 * Handles requests containing COMPACTDATABASE in any case by calling
 * TEDLoggerInstance.TruncateData; nothing is written back to the socket here.
 */
using System;
using System.Net.Sockets;

namespace TEDDataLogger.Server
{
    public class CompactDatabaseRequest : DataServerRequest
    {
        public CompactDatabaseRequest() { }

        public static bool isHandler(string sRequest)
        {
            return sRequest.ToUpper().Contains("COMPACTDATABASE");
        }

        public static bool handleRequest(string sRequest, ref Socket mySocket)
        {
            TEDLoggerInstance.TruncateData();
            return true;
        }
    }
}
