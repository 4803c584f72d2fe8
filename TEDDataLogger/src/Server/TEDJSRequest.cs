using System;
using System.Net.Sockets;

namespace TEDDataLogger.Server
{
	public class TEDJSRequest : StaticFileRequest
	{
		/// <summary>
		/// Serves one fixed script file from the application directory.
		/// </summary>
		public TEDJSRequest() : base("AC_RunActiveContent.js", "application/x-javascript")
		{
		}
		
		// Handle the JavaScript file, it's used by the flash component url.
		public static bool isHandler(string sRequest)
		{
			// Matches anywhere in the request text, case-insensitive.
			return sRequest.ToUpper().Contains("AC_RUNACTIVE");
		}
	}
}
