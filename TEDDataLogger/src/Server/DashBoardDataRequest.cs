using System;
using TEDDataLogger.Data;
using System.Net.Sockets;
using System.Text;


namespace TEDDataLogger.Server
{
    public class DashBoardDataRequest : DataServerRequest
    {
        // Constructor
        public DashBoardDataRequest()
        {
        }
        // if the request is for a specific data object, handle it and return true, false if cannot handle request
        private static System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
        public static bool isHandler(string sRequest)
        {
            return sRequest.ToUpper().Contains("DASHBOARDDATA");
        }
        public static bool handleRequest(string sRequest, ref Socket mySocket)
        {
            String aDataValues = TEDLoggerInstance.GetInstance().dashboardData.ToXML();
            aDataValues = aDataValues.Substring(1);
			Byte[] bSendData = encoding.GetBytes(aDataValues);
			SendHeader("HTTP/1.1", "text/xml", bSendData.Length, " 200 OK", ref mySocket);
            SendToBrowser(bSendData, ref mySocket);
            return true;
        }
    }
}
