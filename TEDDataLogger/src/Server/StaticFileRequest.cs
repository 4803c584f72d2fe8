/*
 * Loads a file from the executable's directory into memory once, at construction, and serves it
 * with a given MIME type on every handleRequest call.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using TEDDataLogger.Util;

namespace TEDDataLogger.Server
{
	public class StaticFileRequest : DataServerRequest
	{
		private static string appPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		
		
		private Byte[] bytes;
		private int iTotBytes;
		
		// File info.
		private string fileType;
		
		public StaticFileRequest(string fileName, string fileType)
		{
			this.fileType = fileType;
			
			Logger.Info("Loading " + fileName);
			iTotBytes = 0;
			// A missing file makes this constructor throw.
			FileStream fs = new FileStream(Path.Combine(appPath, fileName), FileMode.Open, FileAccess.Read, FileShare.Read);
			
			BinaryReader reader = new BinaryReader(fs);
			// The buffer is sized to the file, and iTotBytes sums the bytes read to give the
			// Content-Length.
			bytes= new byte[fs.Length];
         
			int read;
			string sBuffer = "";
			while((read = reader.Read(bytes, 0, bytes.Length)) != 0)
			{
				sBuffer = sBuffer + Encoding.ASCII.GetString(bytes, 0, read);
            	iTotBytes = iTotBytes + read;
			}
			reader.Close();
			fs.Close();
			fs.Dispose();
		}

		// Actually send the file.
		public bool handleRequest(string sRequest, ref Socket mySocket)
		{
			// The request text is not inspected; the same bytes go out each time.
			DataServerRequest.SendHeader("HTTP/1.1", fileType, iTotBytes, " 200 OK", ref mySocket);
			DataServerRequest.SendToBrowser(bytes, ref mySocket);
			return true;
		}
	}
}
