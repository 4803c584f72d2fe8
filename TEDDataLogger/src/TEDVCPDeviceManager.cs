/*
 * Talks to the TED device over a serial port at 19200 baud, 8 data bits, no parity and one stop
 * bit. A single static SerialPort is shared by every instance: Open closes any existing port and
 * makes a new one, and Close disposes it and sets it to null. The factory checks the requested
 * port against the listed ports, falls back to the last one and saves it as the COMPort setting,
 * then builds an instance whose constructor opens the port. Received bytes go into the base class
 * buffer at m_BufPos before ProcReceivedData runs, and a read failure reopens sComPort.
 */
#define TRACE

using System;
using System.IO.Ports;

using TEDDataLogger.Util;
using TEDDataLogger.Server;
using TEDDataLogger.Data;

namespace TEDDataLogger
{
    class TEDVCPDeviceManager : TEDDeviceManager
    {
        public static TEDVCPDeviceManager GetTEDVCPDeviceManagerInstance(String cp)
        {
            // instance starts as null here, so the test below is always true and every call builds
            // a new instance and reopens the port.
            TEDVCPDeviceManager instance = null;

            //Make sure the instance is connected to the Correct Port...
            bool portFound = false;
            // The list starts with "". With system ports {COM1, COM3} it is {"", COM1, COM3}, and
            // a requested COM5 falls back to COM3. With no system ports the list is just {""}, so
            // the fallback is "".
            String[] ports = SerialPorts();
            foreach (String p in ports)
            {
                if (p == cp)
                {
                    Logger.Debug("COM PORT FOUND");
                    portFound = true;
                    break;
                }
            }

            //User defined com port is NOT FOUND.  default to the highest one (COM3, COM4 over COM1, COM2)
            if (!portFound && ports.Length > 0)
            {
                Logger.Info("USER DEFINED COM PORT NOT FOUND. DEFAULTING TO HIGHEST PORT IN THE LIST");
                cp = ports[ports.Length - 1];
                SettingsData.GetInstance().UpdateSetting("COMPort", cp);
            }

            // sComPort is the port that com_DataReceived reopens after a read failure.
            sComPort = cp;
            if ((instance == null) || (comPort.PortName != cp))
            {
                Logger.Info("Instantiating a new Instance of TEDDeviceManager");
                TEDDeviceManager.heartBeatTimer = DateTime.Now;
                instance = new TEDVCPDeviceManager(cp);

            }

            return instance;
        }

        /// <summary>
        /// Reopens the port named in settings, which may differ from sComPort.
        /// </summary>
        public void ResetCOM()
        {
            String cp = SettingsData.GetInstance().COMPort.Value;

            Close();
            Open(cp);
        }

        /// <summary>
        /// On failure the static port is closed and set to null, but the instance is still returned
        /// to the factory.
        /// </summary>
        private TEDVCPDeviceManager(String cp)
        {
            if (Open(cp))
            {
                Logger.Info("Connecting to TED Device on port " + cp);
            }
            else
            {
                Close();
                Logger.Error("Could not connect to TED Device on port " + cp);
            }

        }

        /// <summary>
        /// The finalizer closes the static port only for the current instance, as a later
        /// instance may be using it.
        /// </summary>
        ~TEDVCPDeviceManager()
        {
            if (TEDDeviceManager.GetCurrentInstance() == this) Close();
        }

        /// <summary>
        /// Hides the base method. Puts "" at index 0 ahead of the system names, so {COM1} becomes
        /// {"", "COM1"}.
        /// </summary>
        public new static string[] SerialPorts()
        {
            String[] regular = System.IO.Ports.SerialPort.GetPortNames();

            int i = regular.Length;
            String[] ports = new String[i + 1];
            ports[0] = "";

            regular.CopyTo(ports, 1);
            return ports;
        }

        //Allow external world to poll for data by request...
        public override void RequestData()
        {
            // Writes one byte only when a port exists and is open; otherwise nothing is sent.
            if (comPort != null)
            {
                if (comPort.IsOpen)
                {
                    Logger.Debug("Sending 0xAA to the port");
                    byte[] ImmAck = new byte[1];
                    ImmAck[0] = 0xAA;
                    comPort.Write(ImmAck, 0, ImmAck.Length);
                }
            }
        }



        //--->System.IO.Ports.SerialPort functionality ----->
        // Reads data from the serial port
        private void com_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (comPort != null)
                {
                    // Reads no more than the free space left in m_InBuf, then moves m_BufPos on by
                    // the bytes actually read before ProcReceivedData runs.
                    int readByte = comPort.Read(m_InBuf, m_BufPos, (INBUFLEN - m_BufPos));
                    m_BufPos += readByte;
                    ProcReceivedData();
                }
            }
            catch (System.Exception exc)
            {
                Logger.Error("Exception caught:" + exc.Message, exc);
                // Any exception while reading or processing reopens the port named by sComPort.
                this.Open(sComPort);
            }
        }

        // Handels Serial Communications Errors
        private void com_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            Logger.Error("TED_Console.Serial.com_ErrorReceived.");
        }

        // Called when the serial port is disposed
        private void com_Disposed(object sender, System.EventArgs e)
        {
            Logger.Warning("TED_Console.Serial.com_Disposed event raised.");
        }

        public bool isOpen()
        {
            return comPort != null && comPort.IsOpen;
        }

        // Opens a serial port at 19200 BAUD.
        // return: True if the port is open, False if there was an error.
        public bool Open(string port)
        {
            // The old static port is closed first, so only one SerialPort is ever open. If Open
            // throws, the new port stays assigned but closed, and isOpen reports false.
            try
            {
                if (comPort != null)
                {
                    comPort.Close();
                    comPort = null;
                }
                comPort = new SerialPort(port, 19200, Parity.None, 8, StopBits.One);

                if (comPort != null)
                {
                    // Handlers are attached before opening, so no DataReceived event is missed.
                    comPort.DataReceived += new SerialDataReceivedEventHandler(com_DataReceived);
                    comPort.Disposed += new EventHandler(com_Disposed);
                    comPort.ErrorReceived += new SerialErrorReceivedEventHandler(com_ErrorReceived);

                    try
                    {
                        // RTS and DTR are set to false before the port opens.
                        comPort.RtsEnable = false;
                        comPort.DtrEnable = false;
                        comPort.Open();
                        Logger.Info("Opening COM POrt");
                        Logger.Debug("Baud Rate: " + comPort.BaudRate.ToString());
                        Logger.Debug("Stop Bits:" + comPort.StopBits.ToString());
                        Logger.Debug("Parity:" + comPort.Parity.ToString());
                        Logger.Debug("RTSEnable:" + comPort.RtsEnable);
                        Logger.Debug("DtrEnable:" + comPort.DtrEnable);
                    }
                    catch (System.Exception exc)
                    {
                        Logger.Error(String.Format("Port {0} could not be opened. {1}.", port, exc.Message), exc);
                        return false;
                    }

                    Logger.Debug("The Com Port Has been opened");

                    return true;
                }
                else    // Unable to open Serial port
                {
                    return false;
                }
            }
            catch (System.Exception exc) 
            {
                Logger.Error(String.Format("Port {0} could not be opened. {1}", port, exc.Message), exc);
                return false;
            }

        }

        // Closes the serial port and it RX thread.
        public override void Close()
        {
            // Buffers are discarded only when the port is open. Exceptions are logged, and comPort
            // is set to null in every case.
            if (comPort != null)
            {
                try
                {
                    Logger.Info("Closing Com Port");
                    if (comPort.IsOpen)
                    {
                        // Clears out the receive and send buffers
                        comPort.DiscardInBuffer();
                        comPort.DiscardOutBuffer();
                    }

                    comPort.Close();
                    comPort.Dispose();
                }
                catch (System.Exception exc)
                {
                    Logger.Error("TED_Console.Serial.Close() - exception: ", exc);
                }
            }
            comPort = null;
        }

        public static String sComPort = "COM1";
        /// <summary>
        /// Static, so all instances and the finalizer act on the same port.
        /// </summary>
        private static SerialPort comPort = null;
    }
}
