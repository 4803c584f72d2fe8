using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TEDDataLogger;
using TEDDataLogger.Data;
using Xunit;

namespace TEDDataLoggerTests
{
    /// <summary>
    /// Starts the logger in this process as its start does, on a fresh TED.db and a free data
    /// server port, inside the display-unit stand-in (run with kw=1.5 vrms=120.5 rate=0.1234
    /// answers=3), and waits for the stand-in's three answers.
    /// </summary>
    public class LoggerFixture
    {
        public int Port;
        public DataRow[] StartRows;

        public LoggerFixture()
        {
            File.Delete(Path.Combine(AppContext.BaseDirectory, "TED.db"));
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            SettingsData.GetInstance().UpdateSetting("DataServerPort", Port.ToString());
            // Tests/run.sh runs the D2XX start test once more with the start's D2XX switch.
            if (Environment.GetEnvironmentVariable("TED_D2XX") == "1") TEDDeviceManager.USE_VCP_DRIVER = false;
            TEDLoggerInstance.GetInstance().Initialize();
            for (int i = 0; i < 100; i++)
            {
                StartRows = Helpers.Rows("RDU_SECOND_DATA").Where(r => (float)r["kw"] == 1.5f).ToArray();
                if (StartRows.Length >= 3) break;
                Thread.Sleep(200);
            }
            Thread.Sleep(1500);
        }
    }

    [CollectionDefinition("logger")]
    public class LoggerCollection : ICollectionFixture<LoggerFixture> { }

    /// <summary>
    /// Hands frames to the logger's own frame parser, as the serial port's DataReceived does.
    /// </summary>
    public class FrameFeeder : TEDDeviceManager
    {
        public override void Close() { }
        public override void RequestData() { }

        public bool Feed(byte[] frame)
        {
            resetBuffer();
            Array.Copy(frame, m_InBuf, frame.Length);
            m_BufPos = frame.Length;
            return ProcReceivedData();
        }
    }

    /// <summary>
    /// Gives this thread a culture whose decimal separator is a comma until disposed.
    /// </summary>
    public class German : IDisposable
    {
        private CultureInfo culture = CultureInfo.CurrentCulture;

        public German()
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    public static class Helpers
    {
        public static FrameFeeder Feeder = new FrameFeeder();

        public static DataRow[] Rows(String table)
        {
            return DatabaseManager.GetInstance().ExecuteQuery("SELECT * FROM " + table + ";").Select();
        }

        public static DataRow[] Rows(String table, DateTime time)
        {
            String tick = DatabaseManager.DateTimeToTickString(time);
            return Rows(table).Where(r => (String)r["tick"] == tick).ToArray();
        }

        /// <summary>
        /// The packet before framing: DLE, 0x04 and the fields, 280 bytes (firmware 9) or 278
        /// (firmware 8), with MeterCalib 1000.
        /// </summary>
        public static byte[] NewPacket(int firmware)
        {
            byte[] p = new byte[firmware == 8 ? 278 : 280];
            p[0] = 0x10;
            p[1] = 0x04;
            Put16(p, 107, 1000);
            return p;
        }

        public static byte[] Reading(double kw, double vrms, double rate)
        {
            byte[] p = NewPacket(9);
            Put16(p, 249, kw * 100);
            Put16(p, 253, vrms * 10);
            Put16(p, 278, rate * 10000);
            return Frame(p);
        }

        public static void Put16(byte[] p, int idx, double value)
        {
            short v = (short)Math.Round(value);
            p[idx] = (byte)(v & 0xFF);
            p[idx + 1] = (byte)((v >> 8) & 0xFF);
        }

        public static void Put32(byte[] p, int idx, double value)
        {
            BitConverter.GetBytes((uint)Math.Round(value)).CopyTo(p, idx);
        }

        public static byte[] Frame(byte[] p)
        {
            MemoryStream frame = new MemoryStream();
            frame.WriteByte(0x10);
            frame.WriteByte(0x04);
            for (int i = 2; i < p.Length; i++)
            {
                frame.WriteByte(p[i]);
                if (p[i] == 0x10) frame.WriteByte(0x10);
            }
            frame.WriteByte(0x10);
            frame.WriteByte(0x03);
            return frame.ToArray();
        }

        /// <summary>
        /// One GET to the data server; returns the status line, headers and body as they came.
        /// </summary>
        public static String Get(int port, String path)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                NetworkStream stream = client.GetStream();
                byte[] request = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                stream.Write(request, 0, request.Length);
                return new StreamReader(stream, Encoding.ASCII).ReadToEnd();
            }
        }

        public static String Body(int port, String path)
        {
            String response = Get(port, path);
            return response.Substring(response.IndexOf("\r\n\r\n") + 4);
        }
    }
}
