/*
 * Answers requests that mention HISTORICALDATA with an XML dump of HistoricalData between two
 * dates read from START_DATE and END_DATE.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Globalization;
using TEDDataLogger.Util;
using TEDDataLogger.Data;
using System.Text;

namespace TEDDataLogger.Server
{
	public class HistoricalDataRequest :  DataServerRequest
	{		
		public HistoricalDataRequest()
		{
		}
	
		public static bool isHandler(String sRequest)
		{
			// Matches the name anywhere in the request text, in any case.
			return sRequest.ToUpper().Contains("HISTORICALDATA");
		}

		public static bool handleRequest(string sRequest, ref Socket mySocket)
		{
			Hashtable hParams = DataServerRequest.ParseGetParameters(sRequest);
			
			// gather the start date, default to today.
			string startDateString = DataServerRequest.GetRequestParameter(hParams, "START_DATE");
			Logger.Info(":startDateString:" + startDateString);
			
			string endDateString = DataServerRequest.GetRequestParameter(hParams, "END_DATE");

			if(startDateString == "")
			{
				startDateString = string.Format("{0:MM/dd/yyyy}", DateTime.Now);
			}

			if(endDateString == "")
			{
				endDateString = startDateString;	
			}

			Logger.Info("Pulling historical data for " + startDateString + " - " + endDateString);
			
			DateTime startDate;
			DateTime endDate;
			// Dates are read in US month/day/year order; a string that does not parse leaves the
			// date as DateTime.MinValue.
			DateTimeFormatInfo usDtfi = new CultureInfo("en-US", false).DateTimeFormat;

			DateTime.TryParse(startDateString, usDtfi, DateTimeStyles.AssumeLocal, out startDate);
			DateTime.TryParse(endDateString, usDtfi, DateTimeStyles.AssumeLocal, out endDate);

			HistoricalData hist = new HistoricalData(startDate, endDate);
			string packet =  hist.ToXML();
			
			Logger.Debug(packet);
			
			// Remove the leading character, it breaks the XML parse
			packet = packet.Substring(1);

			// The character dropped above is the byte order mark that ToXML leaves first. ASCII
			// turns any non-ASCII character into '?', and the header length comes from these bytes
			// so that it matches the body.
			ASCIIEncoding encoding = new ASCIIEncoding();
			byte[] asciiBytes = encoding.GetBytes(packet);
			
			DataServerRequest.SendHeader("HTTP/1.1", "text/xml", asciiBytes.Length, " 200 OK", ref mySocket);
			DataServerRequest.SendToBrowser(asciiBytes, ref mySocket);
			// Reports the request as handled even if the send failed.
			return true;
		}
	}
}
