/*
 * Answers line-graph data requests on the data server socket. It reads the graph type, date range
 * and source flags from the request parameters, builds a LineGraphData for them, and sends its XML
 * back as an HTTP 200 text/xml response.
 */
using System;
using System.Collections;
using System.Globalization;

using System.Net.Sockets;
using System.Text;
using TEDDataLogger.Data;
using TEDDataLogger.Util;

namespace TEDDataLogger.Server
{
  /// <summary>
  /// Summary description for LineGraphDataRequest.
  /// </summary>
  public class LineGraphDataRequest : DataServerRequest
  {
    public LineGraphDataRequest()
    {
    }

    public static bool isHandler(string sRequest)
    {
      // Matches "LINEGRAPHDATA" anywhere in the request, ignoring case.
      if (sRequest.ToUpper().Contains("LINEGRAPHDATA"))
      {
        return true;
      }
      else
      {
        return false;
      }
    }

    private static bool parseBoolean(string value)
    {
      // A missing or empty flag counts as false. Any other text goes to Boolean.Parse, which
      // accepts true or false in any case and throws FormatException otherwise.
      if (value == null || value.Length == 0)
      {
        return false;
      }

      return Boolean.Parse(value);
    }

    public static bool handleRequest(string sRequest, ref Socket mySocket)
    {
      Logger.Info("LINE GRAPH DATA REQUEST-------------------------------------");

      Hashtable parameters = DataServerRequest.ParseGetParameters(sRequest);
      // int.Parse throws if TYPE is missing or not a number.
      int graphType = int.Parse(DataServerRequest.GetRequestParameter(parameters, "TYPE"));
      // Times arrive with X in place of each colon and T between date and time, so a value ending
      // "T13X30X00" becomes one ending " 13:30:00" after both replacements.
      String startDate = DataServerRequest.GetRequestParameter(parameters, "START_DATE").Replace("X", ":");
      String endDate = DataServerRequest.GetRequestParameter(parameters, "END_DATE").Replace("X", ":");

      bool useKW = parseBoolean(DataServerRequest.GetRequestParameter(parameters, "USE_KW"));
      bool useMTU1 = parseBoolean(DataServerRequest.GetRequestParameter(parameters, "USE_MTU1"));
      bool useMTU2 = parseBoolean(DataServerRequest.GetRequestParameter(parameters, "USE_MTU2"));

      // With no source selected, the KW series is used, so a request without flags still returns
      // data.
      if (!useKW && !useMTU1 && !useMTU2)
      {
        useKW = true;
      }



      if (startDate != "")
      {
        startDate = startDate.Replace("T", " ");
      }

      if (endDate != "")
      {
        endDate = endDate.Replace("T", " ");
      }

      Logger.Info("Pulling line item graph data for " + startDate + " - " + endDate);

      CultureInfo ci = new CultureInfo("en-US", false);
      DateTimeFormatInfo fi = ci.DateTimeFormat;
      DateTime start;
      DateTime end;

      // The TryParse results are ignored, so an empty or unparsable date leaves start or end at
      // DateTime.MinValue.
      DateTime.TryParse(startDate, fi, DateTimeStyles.AssumeLocal, out start);
      DateTime.TryParse(endDate, fi, DateTimeStyles.AssumeLocal, out end);

      LineGraphData lineGraphData = new LineGraphData(start, end, graphType, useKW, useMTU1, useMTU2);
      string html = lineGraphData.ToXML();

      Logger.Debug(html);
      //Need to remove extra non displayable characters

      html = html.Substring(1);
      // ASCII encoding turns any non-ASCII character into '?'. The header length comes from the
      // byte count, so it matches what is sent.
      ASCIIEncoding encoding = new ASCIIEncoding();
      byte[] bytes = encoding.GetBytes(html);

      SendHeader("HTTP/1.1", "text/xml", bytes.Length, " 200 OK", ref mySocket);
      SendToBrowser(bytes, ref mySocket);

      return true;
    }
  }
}
