/*
 * Handles the load profile event type request by applying an optional ACTION from the query
 * parameters, then always replying with the full event type list as XML. Each entry in the list is
 * tagged with its current status from LoadEventStateMonitor. TOGGLE_EVENT forces a state change,
 * SAVE_EVENT adds a type built from seven numeric parameters, and DEL_EVENT removes one. Any other
 * action only returns the list.
 */
using System;
using System.Net.Sockets;
using System.Collections;
using TEDDataLogger.Util;
using TEDDataLogger.Data;
using TEDDataLogger.Data.LoadProfile;

namespace TEDDataLogger.Server
{
	public class LoadProfileEventTypeRequest : DataServerRequest
	{
		public LoadProfileEventTypeRequest() {}
		/// <summary>
		/// Matches any request whose text contains LOADPROFILEEVENTTYPE in any letter case.
		/// </summary>
		public static bool isHandler(string sRequest) 
		{
			return sRequest.ToUpper().Contains("LOADPROFILEEVENTTYPE");
		}
		public static bool handleRequest(string sRequest,ref Socket mySocket) 
		{
			Hashtable h = ParseGetParameters(sRequest);
			string ACTION = GetRequestParameter(h,"ACTION").ToUpper();
			if ("TOGGLE_EVENT" == ACTION) 
			{
				string NAME = GetRequestParameter(h,"APPLIANCE_NAME");
				LoadEventStateMonitor.GetInstance().ForceStateChange(NAME);
			}
			if ("SAVE_EVENT"==ACTION) 
			{
				string APPLIANCE_NAME = GetRequestParameter(h,"APPLIANCE_NAME");
				// float.Parse throws on a value that is not a number, which ends the request
				// before the type is built or saved.
				float KW1UP = float.Parse(GetRequestParameter(h,"KW1UP"));
				float KW2UP = float.Parse(GetRequestParameter(h,"KW2UP"));
				float KW3UP = float.Parse(GetRequestParameter(h,"KW3UP"));
				float KW1DOWN = float.Parse(GetRequestParameter(h,"KW1DOWN"));
				float KW2DOWN = float.Parse(GetRequestParameter(h,"KW2DOWN"));
				float KW3DOWN = float.Parse(GetRequestParameter(h,"KW3DOWN"));
				float VARIATION = float.Parse(GetRequestParameter(h,"VARIATION"));
				LoadProfileEventType ev = new 
					LoadProfileEventType(APPLIANCE_NAME,KW1UP,KW2UP,KW3UP,KW1DOWN,KW2DOWN,KW3DOWN,VARIATION);
				LoadProfileTypeManager.AddEventType(ev);
				LoadEventStateMonitor.GetInstance().RefreshEventTypes();
			}
			if ("DEL_EVENT"==ACTION) 
			{
				// Deletion reads the name from NAME, not from APPLIANCE_NAME as save and toggle
				// do.
				string APPLIANCE_NAME = GetRequestParameter(h,"NAME");
				LoadProfileTypeManager.DeleteEventType(APPLIANCE_NAME);
				LoadEventStateMonitor.GetInstance().RefreshEventTypes();
			}
			LoadProfileEventTypeList list = new LoadProfileEventTypeList();
			for (int i=0;i<list.LoadProfileEvents.Length;i++) 
			{
				list.LoadProfileEvents[i].status = LoadEventStateMonitor.GetInstance().GetApplianceStatus(list.LoadProfileEvents[i].name);
			}				
			string xmlList = list.ToXML();
			Logger.Debug(xmlList);
			xmlList=xmlList.Substring(1); //there is a weird junk character at the front of the string.
			// ASCII encoding turns any non-ASCII character into '?', and the header's length is
			// the encoded byte count, so the two always agree.
			System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
			byte[] bxmlList = encoding.GetBytes(xmlList);
			SendHeader("HTTP/1.1","text/xml",bxmlList.Length," 200 OK",ref mySocket);
			SendToBrowser(bxmlList,ref mySocket);
			return true;
		}
	}
}
