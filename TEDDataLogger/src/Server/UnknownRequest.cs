using System;
using System.Text;
using System.Net.Sockets;

namespace TEDDataLogger.Server
{
    public class UnknownRequest : DataServerRequest
    {
        // constructor
        public UnknownRequest() { }
        // if the request is for a specific data object, handle it and return true, false if cannot handle request
        public static bool isHandler(string sRequest)
        {
            // accepts every request, so it only works as the last-checked fallback.
            return true;
        }

        public static bool handleRequest(string sRequest, ref Socket mySocket)
        {
            String sError = "Unknown Command.";
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            Byte[] dataResponse = encoding.GetBytes(sError);
            // unknown commands still get status 200; length is the ASCII byte count.
            SendHeader("HTTP/1.1", "text/plain", dataResponse.Length, " 200 OK", ref mySocket);
            // send data
            SendToBrowser(dataResponse, ref mySocket);
            return true;
        }
    }
}
