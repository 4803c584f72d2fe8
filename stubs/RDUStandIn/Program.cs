// Stand-in for the display unit (RDU), a device that is not here. It holds the other end of the
// pseudo-terminal that the logger opens as its serial port, and answers each request byte 0xAA
// with one power packet framed as DLE 0x04 ... DLE ETX, every DLE inside doubled. The fields are
// encoded from name=value arguments at the offsets that SetupData, LogData and EnergyPacket read:
//   pty=PATH        the pseudo-terminal to hold (default /tmp/rdu)
//   kw=1.5,3.0      kW now, one value per request; the last one stays
//   dlr=0.18 vrms=120.5 rate=0.1234 (rate only in a firmware 9 packet)
//   firmware=8      a 280-byte packet, whose rate the logger works out from the tariff:
//   plan=1..3 season=1 summer=START,END (days of year) rates=1150,1300 (ten-thousandths)
//   numrates=N (default: the count of rates) ranges=0,500 (tier breakpoints in kWh or time
//   windows in minutes) kwhmtd=700
//   dual=1 watts1=N watts2=N volts1=N volts2=N (raw counts of MTU 1 and 2)
//   meterday=N calib=N answers=N (stop answering after N requests)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

class RDUStandIn
{
    const byte DLE = 0x10, ETX = 0x03;

    static Dictionary<string, string> args = new Dictionary<string, string>();

    static string Arg(string name, string dflt)
    {
        return args.ContainsKey(name) ? args[name] : dflt;
    }

    static double Num(string name, double dflt)
    {
        return double.Parse(Arg(name, dflt.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
    }

    static string[] List(string name)
    {
        string v = Arg(name, "");
        return v == "" ? new string[0] : v.Split(',');
    }

    static void Put16(byte[] p, int idx, double value)
    {
        short v = (short)Math.Round(value);
        p[idx] = (byte)(v & 0xFF);
        p[idx + 1] = (byte)((v >> 8) & 0xFF);
    }

    static void Put32(byte[] p, int idx, double value)
    {
        BitConverter.GetBytes((uint)Math.Round(value)).CopyTo(p, idx);
    }

    static byte[] Packet(double kw)
    {
        bool fw8 = Arg("firmware", "9") == "8";
        byte[] p = new byte[fw8 ? 278 : 280];
        p[0] = DLE;
        p[1] = 0x04;
        p[2] = (byte)((Arg("season", "0") == "1" ? 1 : 0) | ((int)Num("plan", 0) << 2));
        string[] rates = List("rates");
        string[] ranges = List("ranges");
        string[] summer = List("summer");
        p[3] = (byte)Num("numrates", rates.Length);
        if (summer.Length == 2)
        {
            Put16(p, 16, double.Parse(summer[0]));
            Put16(p, 18, double.Parse(summer[1]));
        }
        for (int i = 0; i < ranges.Length; i++) Put16(p, 20 + 2 * i, double.Parse(ranges[i]));
        for (int i = 0; i < rates.Length; i++) Put16(p, 84 + 2 * i, double.Parse(rates[i]));
        p[106] = (byte)Num("meterday", 0);
        Put16(p, 107, Num("calib", 1000));
        p[109] = (byte)(Arg("dual", "0") == "1" ? 1 : 0);
        Put32(p, 168, Num("kwhmtd", 0) * 60000);
        Put16(p, 249, kw * 100);
        Put16(p, 251, Num("dlr", 0) * 100);
        Put16(p, 253, Num("vrms", 0) * 10);
        Put32(p, 262, Num("watts1", 0));
        Put32(p, 266, Num("watts2", 0));
        Put32(p, 270, Num("volts1", 0));
        Put32(p, 274, Num("volts2", 0));
        if (!fw8) Put16(p, 278, Num("rate", 0) * 10000);

        List<byte> frame = new List<byte>();
        frame.Add(DLE);
        frame.Add(0x04);
        for (int i = 2; i < p.Length; i++)
        {
            frame.Add(p[i]);
            if (p[i] == DLE) frame.Add(DLE);
        }
        frame.Add(DLE);
        frame.Add(ETX);
        return frame.ToArray();
    }

    static void Main(string[] argv)
    {
        foreach (string a in argv)
        {
            int eq = a.IndexOf('=');
            if (eq > 0) args[a.Substring(0, eq).ToLower()] = a.Substring(eq + 1);
        }
        string[] kws = List("kw");
        if (kws.Length == 0) kws = new string[] { "0" };
        int answers = (int)Num("answers", int.MaxValue);
        string pty = Arg("pty", "/tmp/rdu");
        while (!File.Exists(pty)) Thread.Sleep(100);

        using (FileStream input = new FileStream(pty, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1))
        using (FileStream output = new FileStream(pty, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1))
        {
            int requests = 0;
            Action answer = () =>
            {
                lock (output)
                {
                    if (requests >= answers) return;
                    double kw = double.Parse(kws[Math.Min(requests, kws.Length - 1)], CultureInfo.InvariantCulture);
                    requests++;
                    byte[] frame = Packet(kw);
                    output.Write(frame, 0, frame.Length);
                    output.Flush();
                }
            };
            // The logger asks a firmware 8 unit only once, so that unit sends on its own, once a second.
            if (Arg("firmware", "9") == "8")
            {
                new Thread(() => { while (true) { Thread.Sleep(1000); answer(); } }) { IsBackground = true }.Start();
            }
            int b;
            while ((b = input.ReadByte()) >= 0)
            {
                if (b == 0xAA) answer();
            }
        }
    }
}
