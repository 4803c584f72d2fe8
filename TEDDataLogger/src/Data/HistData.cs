/*
 * Decodes the twelve monthly history records that follow the log block: a next-index byte at
 * offset 176, then 6-byte records from 177 to 248. Each Load replaces every slot of Mnth with a
 * new object.
 */
using System;

namespace TEDDataLogger.Data {
    public class HistData {
        public static int NUM_HISTORY_RECS = 12;

        public byte nextIndex = 0;
        public HistoryData[] Mnth = new HistoryData[NUM_HISTORY_RECS];

        public HistData() {
        }

        public bool Load(byte[] packet) {

            int idx = 176;

            nextIndex = packet[idx];
            idx += 1;

            for (int i = 0; i < NUM_HISTORY_RECS; i++) {
                int len = 6;
                int start = idx + i * len;
                HistoryData hist = new HistoryData();
                // Byte 0: month in the low nibble, YearLow in the high nibble. Byte 1: YearHigh in
                // bits 0-2, Day in bits 3-7.
                hist.Month = (byte)(packet[start] & 0x0F);
                hist.YearLow = (byte)(packet[start] >> 4);
                hist.YearHigh = (byte)(packet[start + 1] & 0x07);
                hist.Day = (byte)(packet[start + 1] >> 3);
                // Bytes 2-3 hold a signed kWh count and bytes 4-5 a signed dollar value in tenths,
                // so 1234 becomes 123.4.
                hist.KwH = BitConverter.ToInt16(packet, start + 2);
                hist.Dlr = BitConverter.ToInt16(packet, start + 4) / 10d;

                Mnth[i] = hist;
            }

            return true;
        }
    }
}
