/*
 * Shared helpers for HTTP request handlers: they parse query parameters out of the request text
 * and write a response header and body to the client socket. Handlers call ParseGetParameters and
 * then GetRequestParameter to read inputs, and reply with SendHeader followed by SendToBrowser.
 */
using System;
using System.Net.Sockets;
using System.Collections;
using TEDDataLogger.Util;
using System.Text;

namespace TEDDataLogger.Server
{
	public abstract class DataServerRequest
	{
		protected DataServerRequest()
		{
		}	
		
		protected static string GetRequestParameter(Hashtable hParams, string parameterName)
		{
			// The lookup ignores case because keys were stored uppercased; a missing parameter
			// yields an empty string.
			if(hParams[parameterName.ToUpper()] == null ) return "";
			return hParams[parameterName.ToUpper()].ToString();
		}
		
		protected static Hashtable ParseGetParameters(string sRequest)
		{
			Hashtable hParams = new Hashtable();
			string sFormVars = "";
			
			
			// Everything after the first '?' is split on '&', and each pair is split at its first
			// '='; values are kept without URL decoding. Example: "?a=1&b=2" gives A=1 and B=2.
			if(sRequest.IndexOf("?") > -1)
			{
				sFormVars = sRequest.Substring(sRequest.IndexOf("?") +1);
				
				Logger.Debug("Parsing Paramters: " + sFormVars);
				string name, value;
				while(sFormVars.IndexOf("&") > -1 )
				{
					string val = sFormVars.Substring(0,sFormVars.IndexOf("&"));
					sFormVars = sFormVars.Substring(sFormVars.IndexOf("&")+1);
					Logger.Debug("Parsing pair " + val);
					name = val.Substring(0, val.IndexOf("=")).Trim();
					value = val.Substring( val.IndexOf("=")+1).Trim();
					Logger.Debug("Name: " + name + " Value: " + value);
					// Hashtable.Add throws on a repeated name, and a pair with no '=' makes
					// Substring throw.
					hParams.Add(name.ToUpper(), value);
				}
				Logger.Debug("Parsing pair " + sFormVars);
				string name2 = sFormVars.Substring(0, sFormVars.IndexOf("=")).Trim();
				string value2 = sFormVars.Substring( sFormVars.IndexOf("=")+1).Trim();
				Logger.Debug("Name: " + name2 + " Value: " + value2);
				hParams.Add (name2.ToUpper(), value2);
			}
			return hParams;
		}

		// Sends the header information through a socket which is to be sent to the 
		// browser.
		protected static void SendHeader(string sHttpVersion, string sMIMEHeader, 
			int iTotBytes, string sStatusCode,ref Socket mySocket)
		{             
			string sBuffer = "";

			// if Mime type is not provided set default to text/html
			if(sMIMEHeader.Length == 0)
			{
				sMIMEHeader = "text/html";  // Default Mime Type is text/html
			}
             
			// The status code is appended directly, so callers pass it with a leading space, as in
			// " 200 OK".
			sBuffer = sBuffer + sHttpVersion + sStatusCode + "\r\n"; 
            sBuffer = sBuffer + "Server: datalogger.example\r\n"; 
            sBuffer = sBuffer + "Content-Type: " + sMIMEHeader+ "\r\n"; 
            sBuffer = sBuffer + "Accept-Ranges: bytes\r\n"; 
			
			// Content-Length is left out when the size is zero or less.
			if(iTotBytes > 0)
			{
				sBuffer = sBuffer + "Content-Length: "+ iTotBytes + "\r\n"; 
			}
            
			sBuffer = sBuffer + "\r\n"; 

			byte[] bSendData = Encoding.ASCII.GetBytes(sBuffer);

			SendToBrowser(bSendData, ref mySocket);
			Logger.Debug("Total Bytes Sent : " + iTotBytes.ToString());         
		}
		
		// Sends the data through a socket which is to be sent to the 
		// browser.
		protected static void SendToBrowser(Byte[] bSendData, ref Socket mySocket)
		{
			int numBytes = 0;
			try
			{
				// Nothing is sent on a disconnected socket, and send errors are logged rather than
				// thrown, so callers cannot tell that a send failed.
				if(mySocket.Connected)
				{
					if((numBytes = mySocket.Send(bSendData, bSendData.Length, SocketFlags.None))==-1)
					{
						Logger.Error("Socket Error cannot Send Packet");
					}
					else
					{						
						Logger.Debug(String.Format("No. of bytes send {0}", numBytes));
					}
				}
				else
				{
					Logger.Debug("Connection Dropped....");
				}
			}
			catch(Exception e)
			{
				Logger.Error("Error Occurred : ", e);
			}
		}
	}
}
