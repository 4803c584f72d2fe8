using System;

namespace TEDDataLogger.Data {
    /// <summary>
    /// One 6-byte monthly record. Dlr is already divided by 10.
    /// </summary>
    public class HistoryData {
        public byte Month = 0;
        public byte YearLow = 0;    // 4 LSB's of year
        public byte YearHigh = 0;   // 3 LSB's of year at msb's as below
        public byte Day = 0;        // 3 MSB's of year are ms 3 bits of YearHigh;
        public Int16 KwH = 0;
        public Double Dlr = 0;

        public HistoryData() {
        }
    }
}
