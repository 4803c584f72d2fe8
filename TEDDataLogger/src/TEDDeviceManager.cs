/*
 * Base class for reading the TED device: it picks a driver-specific subclass, then turns raw bytes
 * in a shared receive buffer into energy packets. ProcReceivedData refreshes a LastRead heartbeat
 * setting on a 30-second schedule. IsEnergyPacket finds a power packet framed by DLE 0x04 … DLE
 * ETX, unstuffs doubled DLE bytes into m_PacketData and clears the buffer. PostEnergyPacket then
 * loads those bytes into m_EnergyPacket and forwards valid ones to TEDLoggerInstance. The buffers
 * are static, so every instance shares them.
 */
using System;
using System.Runtime.CompilerServices;
using TEDDataLogger.Util;
using TEDDataLogger.Data;
using System.IO;

namespace TEDDataLogger
{
	public abstract class TEDDeviceManager
	{	
		public EnergyPacket m_EnergyPacket = new EnergyPacket();
		
		public static bool USE_VCP_DRIVER = true;
		
		protected const int           MAXPACKETLEN			=300;
		protected const int			  INBUFLEN				= 1000;
		
		public static DateTime heartBeatTimer = DateTime.Now;
		
		protected static  byte[]        m_InBuf					= new byte[INBUFLEN];
		protected static  int           m_BufPos					= 0;
		protected static  byte[]        m_PacketData				= new byte[MAXPACKETLEN];
		protected static  int			m_PacketLen				= 0;
	        
		protected const byte			DLE = 0x10;
		protected const byte			ETX = 0x03;
		
		protected	TEDDeviceManager()
		{	
		}
		
		private	static TEDDeviceManager instance;
		
		public static TEDDeviceManager GetCurrentInstance()
		{
			return instance;
		}
		
		/// <summary>
		/// A failure while closing the old device is logged and does not stop the new one from
		/// being created.
		/// </summary>
		public static TEDDeviceManager ResetInstance(SettingsData settingsData)
		{
			try
			{
				if(instance!=null)instance.Close();
			}
			catch (Exception e)
			{
				Logger.Warning("Error trying to close instance " + e.Message);
				Logger.Warning(e.StackTrace);
			}
			
			instance = null;
			
			return GetInstance(settingsData);
		}
			
		/// <summary>
		/// Replaces the stored instance without closing the previous one; ResetInstance closes it
		/// first.
		/// </summary>
		public static TEDDeviceManager GetInstance(SettingsData settingsData)
		{
			if(USE_VCP_DRIVER)
			{
				instance = TEDVCPDeviceManager.GetTEDVCPDeviceManagerInstance(settingsData.COMPort.Value);
			}
			else
			{
				instance = new TEDD2XXDeviceManager();
			}
			return instance;
		}
		
		public abstract void Close();

		public abstract void RequestData();

		protected bool ProcReceivedData()
		{
			if(DateTime.Now > heartBeatTimer)
			{
				SettingsData settings = SettingsData.GetInstance();
				settings.UpdateSetting(settings.LastRead.Name, DateTime.Now.Ticks.ToString());
				// The timer advances from its old value, not from now, so it catches up after a
				// gap: if it falls 90 s behind, the next three calls each write.
				heartBeatTimer = heartBeatTimer.AddSeconds(30);
			}
			if(IsEnergyPacket())
			{
				PostEnergyPacket();
				return true;
			}
			return false;
		}

		protected bool IsEnergyPacket()
		{
			int packetStart = -1;
			int packetEnd = 0;
			
			// The scan reads index i+1, so it stops one byte before the end of the buffer.
			for(int i=0; i < INBUFLEN - 1 ; i++)
			{
				// Locate the START (DLE) followed by the packet type byte (only power packets are searched, others are ignored)
				if(packetStart == -1 && m_InBuf[i] == DLE && ( (m_InBuf[i+1] == 4 ))) packetStart = i;
				// Locate the END (DLE,ETX)
				if(packetStart != -1 && m_InBuf[i] == DLE && m_InBuf[i+1] == ETX)
				{
					Logger.Debug("POSSIBLE PACKET SIZE:" + (i - packetStart));
					// A DLE ETX less than 278 bytes after the start is skipped as part of the
					// data; the 278 counts raw buffer bytes, stuffed DLEs included.
					if(i-packetStart >= 278 )
					{
						packetEnd = i+1;
						break;
					}
				}
			}
			
			// Packet found - copy it to the packet buffer
			if(packetStart > -1 && packetEnd > 0)
			{
				Logger.Debug("Packet Found: Packet Start=" + packetStart + " packetEnd="+packetEnd);
				for(int x=0; x < MAXPACKETLEN; x++) m_PacketData[x] = 0;
				// This loop only logs framing bytes for debugging; the copy happens below.
				for(int x=0; x < packetEnd+1; x++)
				{
					if(m_InBuf[x] == DLE) Logger.Debug( x+":DLE");
					if(m_InBuf[x] == 0x04) Logger.Debug(x+":0x04");
					if(m_InBuf[x] == ETX) Logger.Debug(x+":0x03");
					if(m_InBuf[x] == DLE && m_InBuf[x+1] == 0x04) Logger.Debug(x + ":PACKET START");
					if(m_InBuf[x] == DLE && m_InBuf[x+1] == ETX) Logger.Debug(x + ":PACKET END");
				}
				m_PacketLen = packetEnd-packetStart+1;
				Logger.Debug("FOUND PACKET LENGTH: " + m_PacketLen);

				m_PacketLen = 0;
				for(int x=packetStart; x <= packetEnd; x++)
				{
					if(m_PacketLen >= MAXPACKETLEN)
					{
						// Oversized packet found. This is most likely the product of a bad packet. Drop the packet, and reset the buffer.
						Logger.Error("Warning...oversized packet detected. Packet Start="+packetStart + " packetEnd="+packetEnd);
						resetBuffer();
						return false; // NO PACKET FOUND
					}
					
					// Fist external DLE begins the packet and internal registers get unstuffed!
					m_PacketData[m_PacketLen] = m_InBuf[x];
					m_PacketLen++;
					
					// Only DLEs between the two leading and two trailing bytes are unstuffed: a
					// doubled DLE there is copied once and its twin skipped, so 10 10 becomes 10.
					if(x > (packetStart+1) && x < (packetEnd-1) && m_InBuf[x] == DLE)
					{
						if(x+1 < INBUFLEN && m_InBuf[x+1] == DLE)x++;
						
						Logger.Debug("FOUND ESCAPED DLE:" + m_PacketLen);
					}
				}
				// Clearing the buffer after a packet stops that packet from being found again, and
				// also drops any bytes that followed it.
				resetBuffer();
				return true;
			}
			return false;
		}
		
		public void resetBuffer()
		{
			m_BufPos = 0;
			for(int i=0;i<INBUFLEN;i++) m_InBuf[i] = 0;
		}
		
		/// <summary>
		/// Synchronized locks this instance for the call, so calls on one instance do not
		/// interleave their use of m_EnergyPacket.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private void PostEnergyPacket()
		{
			// A type other than 0x04 is saved when saving is enabled, and then matches no case
			// below.
			if(m_PacketData[1] != 0x04)
			{
				Logger.Debug("Energy Packet signature not found");
				savepacket();
			}
				
			byte type = m_PacketData[1];
			switch(type)
			{
				case (0x04): // Real-time power data
					if(m_EnergyPacket.Load(m_PacketData, m_PacketLen))
					{
				    	Logger.Debug("Valid Packet Found");
						TEDLoggerInstance.GetInstance().UpdateEnergyPacketData(m_EnergyPacket);
					}
					else
					{
				    	Logger.Debug("Invalid Packet Found");
						savepacket();
					}
			        break;
			};
		}
		
		private void savepacket()
		{
			// Writes the raw packet to a file named by the current ticks in the working directory;
			// file errors go only to the console.
			if(SAVE_BAD_PACKET_ENABLED)
			{
				long now = System.DateTime.Now.Ticks;
				String fileName = now.ToString() + ".dat";
		        BinaryWriter log;
				try
				{
		            log = new BinaryWriter(File.Open(fileName, FileMode.Create)); 
		            log.Write(m_PacketData, 0, m_PacketLen);
					log.Flush();
					log.Close();
				}
				catch(Exception fe)
				{
					Console.WriteLine(fe.Message);
				}
			}
		}
		
		/// <summary>
		/// Saves any slice of a buffer to a .dat2 file, without checking SAVE_BAD_PACKET_ENABLED.
		/// </summary>
		private void savepacket(byte[] buffer, int start, int len)
		{
			long now = System.DateTime.Now.Ticks;
			String fileName = now.ToString() + ".dat2";

	        BinaryWriter log;
			try
			{
	            log = new BinaryWriter(File.Open(fileName, FileMode.Create)); 
	            log.Write(buffer, start, len);
				log.Flush();
				log.Close();
			}
			catch(Exception fe)
			{
				Console.WriteLine(fe.Message);
			}
		}
		public static bool SAVE_BAD_PACKET_ENABLED = false;
	}
}
