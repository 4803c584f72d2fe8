/*
 * Sends dashfixed.html from the process's working directory as text/html for any request
 * containing /DASHREMOTE. The file is read into a buffer the size of the file, and the whole
 * buffer is sent after a header giving the bytes read.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Web;
using TEDDataLogger.Util;
using TEDDataLogger.Data;

namespace TEDDataLogger.Server
{
    public class RemoteApplicationRequest : DataServerRequest
    {
        public RemoteApplicationRequest()
        {
        }

        public static bool isHandler(String sRequest)
        {
            return (sRequest.ToUpper().Contains("/DASHREMOTE"));
        }

        public static bool handleRequest(String sRequest, ref Socket mySocket)
        {
            int iTotBytes = 0;

            // A missing file throws here, and DataServer's catch logs it and closes the socket.
            FileStream fs = new FileStream("dashfixed.html", FileMode.Open, FileAccess.Read, FileShare.Read);
            
            BinaryReader reader = new BinaryReader(fs);
            // The buffer holds the whole file, and each Read fills it from offset 0.
            byte[] bytBuffer = new byte[fs.Length];
            int iBytes;

            String html = "";
            while ((iBytes = reader.Read(bytBuffer, 0, bytBuffer.Length)) != 0)
            {
                html += System.Text.Encoding.ASCII.GetString(bytBuffer, 0, iBytes);
                iTotBytes += iBytes;
            }
            reader.Close();
            fs.Close();
            fs.Dispose();

            // The length is the total of the bytes read, which equals the buffer size when the
            // file is fully read.
            SendHeader("HTTP/1.1", "text/html", iTotBytes, " 200 OK", ref mySocket);
            SendToBrowser(bytBuffer, ref mySocket);

            return true;
        }
    }
}
