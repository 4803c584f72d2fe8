/*
 * Returns the latest LoadEvent held by LoadEventMonitor as text/xml. If ACTION is CLEAR_EVENT,
 * that event is first replaced with a new LoadEvent, so the reply shows the cleared state.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Collections;
using TEDDataLogger.Util;
using TEDDataLogger.Data.LoadProfile;
using TEDDataLogger.Data;

namespace TEDDataLogger.Server
{
    public class LoadProfileEventRequest : DataServerRequest
    {
         public LoadProfileEventRequest()
		{
        }

        public static bool isHandler(String sRequest)
        {
            return (sRequest.ToUpper().Contains("LOADPROFILEEVENT"));
        }

        public static bool handleRequest(String sRequest, ref Socket mySocket)
        {
            Logger.Debug("Handling the Load Profile Event Request");
            Hashtable parms = ParseGetParameters(sRequest);

            String action = GetRequestParameter(parms, "ACTION");
            Logger.Debug("Action: " + action);
            // An exact, case-sensitive match; any other ACTION value just reads the current event.
            if (action == "CLEAR_EVENT")
            {
                LoadEventMonitor.GetInstance().lastEvent = new LoadEvent();
            }

            // The event is read again after any clear, so the reply reflects it.
            LoadEvent le = LoadEventMonitor.GetInstance().lastEvent;
            Logger.Debug("------------1:" + le);
            string sXML = le.ToXML();
            Logger.Debug(sXML);
            Logger.Debug("------------3");
            // Drops the first character of the XML, as the load profile data handler does.
            sXML = sXML.Substring(1);
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            byte[] bytBuffer = encoding.GetBytes(sXML);
            SendHeader("HTTP/1.1", "text/xml", bytBuffer.Length, " 200 OK", ref mySocket);
            SendToBrowser(bytBuffer, ref mySocket);

            return true;
        }
  }
}
