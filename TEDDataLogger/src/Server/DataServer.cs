/*
 * Serves the dashboard's HTTP GET requests over a plain TCP listener. The constructor binds to the
 * port on every interface and starts a background thread running DoListen. That loop takes one
 * connection at a time, reads a single block of the request and rejects anything that is not a
 * GET. It cuts out the request line and hands it to the first handler whose isHandler matches,
 * then closes the socket. The static isRunning and keepRunning flags are shared by every instance,
 * and clearing keepRunning ends the loop only after the accept that is pending.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Text;
using System.Threading;
using TEDDataLogger.Util;
using TEDDataLogger.Data;

namespace TEDDataLogger.Server
{
    class DataServer
    {
        private TcpListener portListener = null;
        /// <summary>
        /// The constructor always overwrites this default.
        /// </summary>
        private int port = 9090;

        public static bool isRunning = false;
        /// <summary>
        /// Static, so a stop request reaches whichever instance is looping.
        /// </summary>
        public static bool keepRunning = true;

        private Thread dataThread;

        /// <summary>
        /// These three handlers are called through instances; every other handler is called
        /// statically.
        /// </summary>
        private ApplicationRequest applicationRequest = new ApplicationRequest();
        private TEDFlashObjectRequest flashObjectRequest = new TEDFlashObjectRequest();
        private TEDJSRequest jsRequest = new TEDJSRequest();


        public DataServer(int port)
        {
            this.port = port;
            // Reset before the thread starts, so a stop left over from an earlier server does not
            // end the new loop at once.
            keepRunning = true;
            try
            {
                //Create a TcpListener to accept client requests
                portListener = new TcpListener(IPAddress.Any, port);
                portListener.Start();
                Logger.Info("Web Server Running on port " + port);
                dataThread = new Thread(new ThreadStart(DoListen));
                // A background thread does not keep the process alive on exit.
                dataThread.IsBackground = true;
                dataThread.Start();
            }
            catch (System.Exception ex)
            {
                // When binding or starting fails, no listening thread exists and the object stays
                // constructed but idle.
                Logger.Error("Error Trying to bind to port :" + port, ex);
                return;
            }
        }

        public void DoListen()
        {
            int iStartPos = 0;
            isRunning = true;
            while (keepRunning)
            {
                Socket mySocket = null;
                try
                {
                    // AcceptSocket blocks, so keepRunning is checked again only after the next
                    // client arrives.
                    mySocket = portListener.AcceptSocket();
                    Logger.Debug("Socket Type " + mySocket.SocketType);
                    if (mySocket.Connected)
                    {
                        Logger.Debug(String.Format("\nClient Connected!!\n==================\n CLient IP {0}\n", mySocket.RemoteEndPoint));

                        // Only one Receive of at most 1024 bytes is made. The unused tail of the
                        // buffer stays zero and becomes NUL characters in sBuffer, so the string
                        // is always 1024 characters long.
                        byte[] bReceive = new byte[1024];
                        mySocket.Receive(bReceive, bReceive.Length, 0);

                        //Convert Byte to String
                        string sBuffer = Encoding.ASCII.GetString(bReceive);
                        // Because sBuffer is always 1024 characters, Substring(0, 3) cannot run
                        // past the end; a request such as "POST /x" is closed without a reply.
                        if (sBuffer.Substring(0, 3) != "GET")
                        {
                            Logger.Debug("Only Get Method is supported..");
                            mySocket.Close();
                            continue;
                        }

                        // Looking For HTTP for determining end of Request String
                        iStartPos = sBuffer.IndexOf("HTTP", 1);
                        string sHttpVersion = sBuffer.Substring(iStartPos, 8);
                        string sRequest = sBuffer.Substring(0, iStartPos - 1);

                        // Backslashes become forward slashes so the handlers' path matches see one
                        // kind of separator.
                        sRequest = sRequest.Replace("\\", "/");

                        Logger.Debug("sRequest: " + sRequest);

                        // Order matters. The checks are substring matches, and the first match
                        // wins, so /DASHREMOTE is asked before /DASH.
                        if (DashBoardDataRequest.isHandler(sRequest))
                        {
                            DashBoardDataRequest.handleRequest(sRequest, ref mySocket);
                        }
                        else
                            if (HistoricalDataRequest.isHandler(sRequest))
                           {
                               HistoricalDataRequest.handleRequest(sRequest, ref mySocket);
                           }
                        else
                                if (LineGraphDataRequest.isHandler(sRequest))
                                {
                                    LineGraphDataRequest.handleRequest(sRequest, ref mySocket);
                                }
                        else
                                if (SettingsDataRequest.isHandler(sRequest))
                                {
                                    SettingsDataRequest.handleRequest(sRequest, ref mySocket);
                                }
                            else
                                if (LoadProfileEventTypeRequest.isHandler(sRequest))
                                {
                                    LoadProfileEventTypeRequest.handleRequest(sRequest, ref mySocket);
                                }
                                else
                                    if (LoadProfileEventRequest.isHandler(sRequest))
                                    {
                                        // LoadProfileEventRequest.isHandler also matches any
                                        // request that contains LOADPROFILEEVENTTYPE, so this test
                                        // has to stay after the event type handler.
                                        LoadProfileEventRequest.handleRequest(sRequest, ref mySocket);
                                    }
                                    else
                                        if (LoadProfileDataRequest.isHandler(sRequest))
                                        {
                                            LoadProfileDataRequest.handleRequest(sRequest, ref mySocket);
                                        }
                                        else
                                            if (RemoteApplicationRequest.isHandler(sRequest))
                                            {
                                                RemoteApplicationRequest.handleRequest(sRequest, ref mySocket);
                                            }
                                            else
                                                if (ApplicationRequest.isHandler(sRequest))
                                                {
                                                    applicationRequest.handleRequest(sRequest, ref mySocket);
                                                }
                                                else
                                                    if (TEDFlashObjectRequest.isHandler(sRequest))
                                                    {
                                                        flashObjectRequest.handleRequest(sRequest, ref mySocket);
                                                    }
                                                    else
                                                        if (TEDJSRequest.isHandler(sRequest))
                                                        {
                                                            jsRequest.handleRequest(sRequest, ref mySocket);
                                                        }
                                                        else
                                                            if (DataExportReport.isHandler(sRequest))
                                                            {
                                                                DataExportReport.handleRequest(sRequest, ref mySocket);
                                                            }
                                                            else
                                                                if (CompactDatabaseRequest.isHandler(sRequest))
                                                                {
                                                                    CompactDatabaseRequest.handleRequest(sRequest, ref mySocket);
                                                                }
                                                            else
                                                                {
                                                                    // Anything that no handler claims gets
                                                                    // UnknownRequest's reply.
                                                                    UnknownRequest.handleRequest(sRequest, ref mySocket);
                                                                }

                        // Handlers get the socket by ref but do not close it; the loop closes it
                        // after every handled request.
                        mySocket.Close();
                    }
                }
                catch (System.Exception e)
                {
                    // A failure on one connection is logged, its socket is closed, and the loop
                    // carries on with the next client.
                    Logger.Warning("Error handling the client socket connection: " + e.Message);                
                    if (mySocket != null) mySocket.Close();
                }
            }
            // Reached only once keepRunning is false. The listener is stopped and released, and
            // isRunning tells callers the loop has ended.
            portListener.Stop();
            portListener = null;
            isRunning = false;
            Logger.Debug("------------------EXITING DO LISTEN WHILE LOOP");
        }
    }
}
