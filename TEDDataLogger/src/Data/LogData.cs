/*
 * Decodes the daily and month-to-date history block, offsets 134 through 175, into voltage, peak
 * and running-total fields. Load writes every field on each call and formats the two minute-of-day
 * times as hh:mm text. The totals arrive as 32-bit little-endian counters and are divided down to
 * kWh and dollars. EnergyPacket.CalculateCurrentRate reads KwhMtdSum for tiered plans.
 */
using System;

namespace TEDDataLogger.Data {
    public class LogData {
          //------------ DAILY HISTORY LOG------------    
        public double LoVrmsTdy = 0;    // 16
        public ushort LoVtimTdy = 0;     // 16  
        public string stLoVtimTdy = "";   // 00:00  (hh:mm) derived from lovTimTdy minutes from midnight
        public double HiVrmsTdy = 0;     // 16
        public ushort HiVtimTdy = 0;     // 16
        public string stHiVtimTdy = "";   // 23:24 derived from hivTimTdy
        public double LoVrmsMtd = 0;     // 16 integer xxx.x
        public byte LoVDayMtd = 0;      // 8
        public double HiVrmsMtd = 0;     // 16 integer xxx.x
        public byte HiVdayMtd = 0;      // 8
        public double KwPeakTdy = 0;     // 16
        public double DlrPeakTdy = 0;    // 16 integer used for negative // double xxx.xx
        public double KwPeakMtd = 0;     // 16
        public double DlrPeakMtd = 0;    // 16 integer used for negative
        public double DlrTdySum = 0;     // 32
        public UInt32 WattTdySum = 0;    // 32

        public double KWhrTdySum = 0;   //32
        public UInt32 KwhMtdCnt = 0;     // 32
        public double KwhMtdSum = 0;     // 32 double xxx.xxx
        public double DlrMtdSum = 0;     // 32 double xxxxx.xx

        public LogData() {
        }

        public bool Load(byte[] packet) {
            int idx;

            idx = 134;
            // 16-bit values in this section are unsigned, e.g. 1205 gives 120.5 V, except the two
            // dollar peaks, which are signed so that net generation reads negative.
            LoVrmsTdy = (packet[idx] + (UInt16)(packet[idx + 1] * 256)) / 10.0;
            idx += 2;
            LoVtimTdy = (UInt16)(packet[idx] + (UInt16)(packet[idx + 1] * 256));
            idx += 2;

            // Minutes from midnight are split into hours and minutes, so 75 gives "01:15".
            int hh = LoVtimTdy / 60;
            int mm = LoVtimTdy % 60;
            stLoVtimTdy = hh.ToString("00") + ":" + mm.ToString("00");

            HiVrmsTdy = (packet[idx] + (UInt16)(packet[idx + 1] * 256)) / 10.0;
            idx += 2;
            HiVtimTdy = (UInt16)(packet[idx] + (UInt16)(packet[idx + 1] * 256));
            idx += 2;

            hh = HiVtimTdy / 60;
            mm = HiVtimTdy % 60;
            stHiVtimTdy = hh.ToString("00") + ":" + mm.ToString("00");

            LoVrmsMtd = (packet[idx] + (UInt16)(packet[idx + 1] * 256)) / 10.0;
            idx += 2;
            LoVDayMtd = packet[idx];
            idx += 1;
            HiVrmsMtd = (packet[idx] + (UInt16)(packet[idx + 1] * 256)) / 10.0;
            idx += 2;
            HiVdayMtd = packet[idx];
            idx += 1;
            KwPeakTdy = (packet[idx] + (UInt16)(packet[idx + 1] * 256)) / 100.0;
            idx += 2;
            // The Int16 cast makes a high byte of 0x80 or more negative: bytes 0x18,0xFC are 64536
            // unsigned but -1000 signed, which gives -10.00.
            DlrPeakTdy = (Int16)(packet[idx] + (UInt16)(packet[idx + 1] * 256)) / 100.0;
            idx += 2;
            KwPeakMtd = (UInt16)(packet[idx] + (UInt16)(packet[idx + 1] * 256)) / 100.0;
            idx += 2;
            DlrPeakMtd = (Int16)(packet[idx] + (UInt16)(packet[idx + 1] * 256)) / 100.0;
            idx += 2;

            // Four bytes are read lowest first into an unsigned 32-bit counter; dividing by 600000
            // turns 1200000 into 2.0.
            UInt32 tmp = (UInt32)(packet[idx] + (UInt32)(packet[idx + 1] * 256) + (UInt32)(packet[idx + 2] * 256 * 256) + (UInt32)(packet[idx + 3] * 65536 * 256));
            idx += 4;
            DlrTdySum = (double)tmp / 600000.0f;

            WattTdySum = (UInt32)(packet[idx] + (UInt32)(packet[idx + 1] * 256) + (UInt32)(packet[idx + 2] * 256 * 256) + (UInt32)(packet[idx + 3] * 65536 * 256));
            idx += 4;
            // Divided by 60000, so 120000 gives 2.0.
            KWhrTdySum = (double)WattTdySum / 60000.0f;

            KwhMtdCnt = (UInt32)(packet[idx] + (UInt32)(packet[idx + 1] * 256) + (UInt32)(packet[idx + 2] * 256 * 256) + (UInt32)(packet[idx + 3] * 65536 * 256));
            idx += 4;
            // The same 32-bit decode goes straight into the double, which is then divided below by
            // the same 60000 as today's total.
            KwhMtdSum = (packet[idx] + (UInt32)(packet[idx + 1] * 256) + (UInt32)(packet[idx + 2] * 256 * 256) + (UInt32)(packet[idx + 3] * 65536 * 256));
            idx += 4;
            // Convert to kWh
            KwhMtdSum = KwhMtdSum / 60000.0f;
            // Divided by 10000 here and by 60 below, 600000 in all, the same scale as DlrTdySum:
            // 1200000 gives 120 and then 2.0.
            DlrMtdSum = (packet[idx] + (UInt32)(packet[idx + 1] * 256) + (UInt32)(packet[idx + 2] * 256 * 256) + (UInt32)(packet[idx + 3] * 65536 * 256)) / 10000.0;
            idx += 4;

            // Convert to Dlr
            DlrMtdSum = DlrMtdSum / 60.0f;

            return true;
        }



    }
}
