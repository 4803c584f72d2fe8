/*
 * Talks to the TED RDU through the FTDI D2XX driver, whose functions are declared here by
 * P/Invoke. RequestData starts a read unless one is already running. D2XXRequestData opens device
 * 0, sets 19200 baud, 8 data bits, 1 stop bit, no parity and no flow control, and clears both
 * queues. It then writes the single byte 0xAA, reads one byte at a time into the inherited buffer
 * until ProcReceivedData accepts a packet or READ_TIMEOUT seconds pass, and closes the device. If
 * the open fails, it asks the driver to rescan and reload and gives up for that call.
 */
using System;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using System.Threading;
using System.Net.Sockets;

using TEDDataLogger.Data;
using TEDDataLogger.Util;

namespace TEDDataLogger
{
  internal class TEDD2XXDeviceManager : TEDDeviceManager
    {
    [DllImport("FTD2XX.dll")]
    static extern FT_STATUS FT_ResetDevice(uint ftHandle);

    [DllImport("FTD2XX.dll")]
    static extern FT_STATUS FT_Rescan();

    [DllImport("FTD2XX.dll")]
    static extern FT_STATUS FT_Reload(int vid, int pid);


    [DllImport("FTD2XX.dll")]
    static extern FT_STATUS FT_Open(uint uiPort, ref uint ftHandle);

    [DllImport("FTD2XX.dll")]
    static extern FT_STATUS FT_CyclePort(uint ftHandle);

    [DllImport("FTD2XX.dll")]
    static extern FT_STATUS FT_Close(uint ftHandle);

    [DllImport("FTD2XX.dll")]
    static extern unsafe FT_STATUS FT_Write(uint ftHandle,
      void* lpBuffer,
      uint dwBytesToRead,
      ref uint lpdwBytesWritten);

    [DllImport("FTD2XX.dll")]
    static extern unsafe FT_STATUS FT_Read(uint ftHandle,
      void* lpBuffer,
      uint dwBytesToRead,
      ref uint lpdwBytesReturned);

    [DllImport("FTD2XX.dll")]
    static extern FT_STATUS FT_GetStatus(uint ftHandle,
      ref uint lpdwAmountInRxQueue,
      ref uint lpdwAmountInTxQueue,
      ref uint lpdwEventStatus);

    [DllImport("FTD2XX.dll")]
    static extern FT_STATUS FT_SetTimeouts(uint ftHandle,
      uint dwReadTimeout,
      uint dwWriteTimeout);

    [DllImport("FTD2XX.dll")]
    static extern FT_STATUS FT_Purge(uint ftHandle, uint dwMask);

    [DllImport("FTD2XX.dll")]
    static extern FT_STATUS FT_SetBaudRate(uint ftHandle, uint dwBaudRate);

    [DllImport("FTD2XX.dll")]
    static extern FT_STATUS FT_SetFlowControl(uint ftHandle,
      ushort usFlowControl,
      byte uXon,
      byte uXoff);

    [DllImport("FTD2XX.dll")]
    static extern FT_STATUS FT_SetDataCharacteristics(uint ftHandle,
      byte uWordLength,
      byte uStopBits,
      byte uParity);

    /// <summary>
    /// Seconds to wait before timing out.
    /// </summary>
    public static int READ_TIMEOUT = 5;


    /// <summary>
    /// Flag values passed to the driver calls below. Of these, only the RX and TX purge, 8 bits, 1
    /// stop bit, no parity and no flow are used in this class.
    /// </summary>
    public const byte FT_PURGE_RX = 1; //0x01
    public const byte FT_PURGE_TX = 2; //0x02

    public const byte FT_STOP_BITS_1 = 0; //0x00
    public const byte FT_STOP_BITS_1_5 = 1; //0x01
    public const byte FT_STOP_BITS_2 = 2; //0x02

    public const byte FT_PARITY_NONE = 0; //0x00
    public const byte FT_PARITY_ODD = 1; //0x01
    public const byte FT_PARITY_EVEN = 2; //0x02
    public const byte FT_PARITY_MARK = 3; //0x03
    public const byte FT_PARITY_SPACE = 4; //0x04

    public const ushort FT_FLOW_NONE = 0x0000;
    public const ushort FT_FLOW_RTS_CTS = 0x0100;
    public const ushort FT_FLOW_DTR_DSR = 0x0200;
    public const ushort FT_FLOW_XON_XOFF = 0x0400;

    public const byte FT_BITS_8 = 8;
    public const byte FT_BITS_7 = 7;
    public const byte FT_BITS_6 = 6;
    public const byte FT_BITS_5 = 5;

    public static ulong FT_OK = 0;


    /// <summary>
    /// Members are numbered from 0 upward in declaration order; logging a status prints its member
    /// name.
    /// </summary>
    enum FT_STATUS
    {
      FT_OK = 0,
      FT_INVALID_HANDLE,
      FT_DEVICE_NOT_FOUND,
      FT_DEVICE_NOT_OPENED,
      FT_IO_ERROR,
      FT_INSUFFICIENT_RESOURCES,
      FT_INVALID_PARAMETER,
      FT_INVALID_BAUD_RATE,
      FT_DEVICE_NOT_OPENED_FOR_ERASE,
      FT_DEVICE_NOT_OPENED_FOR_WRITE,
      FT_FAILED_TO_WRITE_DEVICE,
      FT_EEPROM_READ_FAILED,
      FT_EEPROM_WRITE_FAILED,
      FT_EEPROM_ERASE_FAILED,
      FT_EEPROM_NOT_PRESENT,
      FT_EEPROM_NOT_PROGRAMMED,
      FT_INVALID_ARGS,
      FT_OTHER_ERROR
    }

    /// <summary>
    /// Set by FT_Open and used by every later driver call in the same request. It keeps its last
    /// value between requests.
    /// </summary>
    private UInt32 ftHandle = 0;

    /// <summary>
    /// True while D2XXRequestData runs, including its open-failure path, so RequestData can skip
    /// overlapping calls.
    /// </summary>
    private bool isRequestingData = false;

    ~TEDD2XXDeviceManager()
    {
      Close();
    }

    public override void Close()
    {
    }


    /// <summary>
    /// method to request data from the RDU device
    /// </summary>
    public override void RequestData()
    {
      // A call made while a request is running is dropped, not queued behind the Synchronized
      // lock.
      if (isRequestingData == false)
      {
        D2XXRequestData();
      }
      else
      {
        Logger.Info("Still processing previous packet. Ignoring request for data");
      }
    }

    private void ftdRescan()
    {
      FT_STATUS status = FT_Rescan();

      if (status == FT_STATUS.FT_OK)
      {
        Logger.Info("Rescan Successful");
      }
      else
      {
        Logger.Error("Rescan Error: " + status);
      }
    }

    private void ftdReload()
    {
      // Passes 0x193 and 0x1771 as vid and pid. A failure is only logged.
      FT_STATUS status = FT_Reload(0x193, 0x1771);

      if (status == FT_STATUS.FT_OK)
      {
        Logger.Info("Reload Successful");
      }
      else
      {
        Logger.Error("Reload Error: " + status);
      }
    }


    /// <summary>
    /// Synchronized holds this object's lock for the whole call, so two calls on one manager never
    /// use ftHandle and the buffer at the same time.
    /// </summary>
    [MethodImplAttribute(MethodImplOptions.Synchronized)]
    public void D2XXRequestData()
    {
      isRequestingData = true;

      Logger.Debug("Opening the connection to the RDU");
      // Index 0 opens the first device the driver lists.
      FT_STATUS status = FT_Open(0, ref ftHandle);

      if (status == FT_STATUS.FT_OK)
      {
        Logger.Info("Connecting to TED RDU");
      }
      else
      {
        Logger.Error("Could not connect to TED Device: " + status);
        Logger.Error("Attempting to RESET the port");
        ftdRescan();
        // After a failed open, it rescans and reloads with 2-second pauses, then clears the flag
        // and returns without reading; the next RequestData tries again.
        Thread.Sleep(2000);
        ftdReload();
        Thread.Sleep(2000);
        isRequestingData = false;
        return;
      }


      // Each setting's status is only logged at debug level, and a failing setting does not stop
      // the request.
      Logger.Debug("FT_SetBaudRate: " + FT_SetBaudRate(ftHandle, 19200));

      Logger.Debug("FT_SetTimeouts: " + FT_SetTimeouts(ftHandle, 5000, 5000));

      // Purging both queues (mask 1 | 2 = 3) drops bytes left from earlier traffic so they do not
      // start the new packet.
      Logger.Debug("FT_Purge: " + FT_Purge(ftHandle, FT_PURGE_RX | FT_PURGE_TX));

      Logger.Debug("FT_SetDataCharacteristics: " + FT_SetDataCharacteristics(ftHandle,
        FT_BITS_8,
        FT_STOP_BITS_1,
        FT_PARITY_NONE));


      Logger.Debug("FT_SetFlowControl: " + FT_SetFlowControl(ftHandle, FT_FLOW_NONE, 0, 0));

      Logger.Info("Sending 0xAA to the port");
      UInt32 numBytesWritten = 0;
      byte[] writeData = { 0xAA };
     
      unsafe
        {
        fixed (byte* pWriteData = writeData)
        {
          // A failed write is logged, and reading still goes ahead.
          status = FT_Write(ftHandle, pWriteData, 1, ref numBytesWritten);

          if (status == FT_STATUS.FT_OK)
          {
            Logger.Debug("SUCESSFULLY WROTE " + numBytesWritten + " bytes to the RDU");
          }
          else
          {
            Logger.Error("ERROR WRITING BYTES TO THE RDU : " + status);
          }
        }


        DateTime currentTime = DateTime.Now;
        double totalSeconds = 0;

        // resetBuffer runs before the loop, which fills m_InBuf from m_BufPos onward.
        resetBuffer();

        while (totalSeconds < READ_TIMEOUT)
        {
          UInt32 numItems = 0;
          UInt32 bytesRead = 0;
          TimeSpan elapsedTime = DateTime.Now - currentTime;
          // Elapsed time is measured before each read, and each FT_Read can wait up to the 5000 ms
          // set above, so the loop may run past READ_TIMEOUT by up to one read.
          totalSeconds = elapsedTime.TotalSeconds;
          numItems = 1;

          // One byte is read straight into m_InBuf at m_BufPos; fixed pins the array during the
          // native call. m_BufPos advances by the count actually read, which is zero when the read
          // times out.
          fixed (byte* readBuff = &m_InBuf[m_BufPos])
          {
            status = FT_Read(ftHandle, readBuff, numItems, ref bytesRead);
            m_BufPos += (int)bytesRead;

            // Once at least 280 bytes are buffered, ProcReceivedData is tried after every read
            // until it returns true.
            if (m_BufPos >= 280)
            {
              if (ProcReceivedData() == true)
              {
                Logger.Info("Packet Received");
                break;
              }
            }

            // Sleep(0) yields the rest of the time slice to other ready threads between reads.
            Thread.Sleep(0);
          }
        }     
  
        // A loop ended by a received packet leaves totalSeconds below the limit, so only the
        // time-out path logs this warning.
        if (totalSeconds > READ_TIMEOUT)
        {
          Logger.Warning("Timeout Reading Data from the RDU");
        }
      }

      Logger.Debug("Closing the connection to the RDU");
      // The device is closed whether or not a packet arrived, so the next request opens it again.
      FT_Close(ftHandle);

      isRequestingData = false;
    }
  }
}
