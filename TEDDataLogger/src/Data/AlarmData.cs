/*
 * Decodes the alarm-settings block of the device packet. The block is one flag byte at offset 121
 * followed by six 16-bit little-endian thresholds that end at byte 133, between the setup block
 * and the daily log block at 134. Load overwrites every field on each call.
 */
using System;

namespace TEDDataLogger.Data {
    public class AlarmData {
        //------------ ALARM PARAMETERS------------  8
        private byte bits1 = 0;
        private bool ynAlarms = false;
        private bool ynAlarmBuz = false;
        private Int16 AlmPeakHrCost = 0;   //  16
        private Int16 AlmPeakKw = 0;       //  16
        private Int16 AlmPeakMtdCost = 0;  //  16
        private Int16 AlmPeakMtdKwh = 0;   //  16
        private Int16 AlmLoVrms = 0;       //  16
        private Int16 AlmHiVrms = 0;       //  16

        public AlarmData() {
        }

        public bool Load(byte[] packet) {


            int idx = 121;

            bits1 = packet[idx];
            idx += 1;
            // bit 0  Alarms On/Off        0 = No,           1 = YES,
            // bit 1  Beep On/Off          0 = No,           1 = YES,

            ynAlarms = (bits1 & 0x01) > 0;
            ynAlarmBuz = (bits1 & 0x02) > 0;

            // The value is the low byte plus the high byte times 256. The Int16 cast on the high
            // part makes the result signed: bytes 0x10,0x27 give 10000, and a high byte of 0x80 or
            // more gives a negative value.
            AlmPeakHrCost = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
            idx += 2;
            AlmPeakKw = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
            idx += 2;
            AlmPeakMtdCost = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
            idx += 2;
            AlmPeakMtdKwh = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
            idx += 2;
            AlmLoVrms = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
            idx += 2;
            AlmHiVrms = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
            idx += 2;

            return true;
        }
    }
}
