/*
 * Answers a LOADPROFILEDATA GET with a LoadProfileReport in XML for a date range and event type. A
 * missing START_DATE becomes today, and a missing END_DATE copies the start date. Both are parsed
 * with the en-US format, and the XML is sent as ASCII text/xml.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using TEDDataLogger.Data;
using TEDDataLogger.Data.LoadProfile;
using TEDDataLogger.Util;

namespace TEDDataLogger.Server
{
    public class LoadProfileDataRequest : DataServerRequest
    {
        public LoadProfileDataRequest()
        {
        }


        public static bool isHandler(String sRequest)
        {
            return (sRequest.ToUpper().Contains("LOADPROFILEDATA"));
        }

        public static bool handleRequest(String sRequest, ref Socket mySocket)
        {
            Hashtable parms = ParseGetParameters(sRequest);

            String sDate = GetRequestParameter(parms, "START_DATE");
            String eDate = GetRequestParameter(parms, "END_DATE");
            String eventType = GetRequestParameter(parms, "EVENT_TYPE");

            // The comparison is with "", so a missing parameter is taken to come back as an empty
            // string.
            if (sDate == "")
            {
                sDate = String.Format("{0:MM/dd/yyyy}", DateTime.Now);
            }

            if (eDate == "")
            {
                eDate = sDate;
            }

            Logger.Info("Pulling load profile data for " + sDate + " - " + eDate);
            DateTime startDate, endDate;

            // Dates are read as US month/day/year whatever the machine's culture is.
            System.Globalization.DateTimeFormatInfo dateTimeInfo = new System.Globalization.CultureInfo("en-US", false).DateTimeFormat;

            // The TryParse results are ignored; a date that fails to parse stays DateTime.MinValue
            // and goes into the report as it is.
            DateTime.TryParse(sDate, dateTimeInfo, System.Globalization.DateTimeStyles.AssumeLocal, out startDate);
            DateTime.TryParse(eDate, dateTimeInfo, System.Globalization.DateTimeStyles.AssumeLocal, out endDate);

            LoadProfileReport report = new LoadProfileReport(startDate, endDate, eventType);
            String sXML = report.ToXML();
            Logger.Info(sXML);

            // The first character of the ToXML output is removed before sending.
            sXML = sXML.Substring(1);

            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            // The Content-Length is the encoded byte count; ASCII turns any non-ASCII character
            // into '?', one byte each.
            byte[] bytBuffer = encoding.GetBytes(sXML);
            SendHeader("HTTP/1.1", "text/xml", bytBuffer.Length, " 200 OK", ref mySocket);
            SendToBrowser(bytBuffer, ref mySocket);

            return true;
        }
    }
}
