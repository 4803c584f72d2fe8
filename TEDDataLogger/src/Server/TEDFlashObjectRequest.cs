/*
 * Gives the static-file base TED.swf with the Flash content type and claims any request containing
 * TED.SWF, in any case.
 */
using System;
using System.Net.Sockets;


namespace TEDDataLogger.Server
{
	public class TEDFlashObjectRequest: StaticFileRequest
	{
		public TEDFlashObjectRequest():base("TED.swf","application/x-shockwave-flash") {}
		public static new  bool isHandler(string sRequest) 
		{
			return sRequest.ToUpper().Contains("TED.SWF");

		}

	}

}
