/*
 * Parses one whole device packet into section objects plus live readings, and serves as the
 * XML-serializable root for that data. Load uses the length to tell the two firmware layouts
 * apart, then hands the same buffer to SetupData, AlarmData, LogData and HistData. Each of those
 * reads its own fixed offsets (2-120, 121-133, 134-175 and 176-248), and Load then reads the live
 * values from offset 249 itself. The firmware 8 layout carries no current rate, so
 * CalculateCurrentRate derives one from the freshly loaded tariff and month-to-date energy.
 */
using System;
using System.Xml.Serialization;
using TEDDataLogger.Util;





namespace TEDDataLogger.Data {
    // XML serialization
    [XmlRoot("EnergyPacket", Namespace = "", IsNullable = false)]

    public class EnergyPacket {
        /// <summary>
        /// Shared by all instances and reset by every Load call, so the last packet loaded decides
        /// it. XmlSerializer does not write static fields.
        /// </summary>
        public static int FIRMWARE = 9;    
        [XmlIgnore]
        private const byte DLE = 0x10;
        [XmlIgnore]
        private const byte ETX = 0x003;

        public static byte FLAG_MSGSTART = 0x01;   // true if this is the start packet, packet starts with DLE and ends with ETX
        public static byte FLAG_BUZZON = 0x02;     // returns true if the buzzer is on
        public static byte FLAG_GREENLED = 0x04;   // returns true if green led is on
        public static byte FLAG_YELLOWLED = 0x08;  // returns true if yellow led is on
        public static byte FLAG_REDLED = 0x10;     // returns true if red led is on
        public static byte FLAG_LEDTEST = 0x20;    // returns true if the led test is in progress


        [XmlElement(ElementName = "SetupData")]
        public SetupData m_SetupData = new SetupData();
        [XmlElement(ElementName = "AlarmData")]
        public AlarmData m_AlarmData = new AlarmData();
        [XmlElement(ElementName = "LogData")]
        public LogData m_LogData = new LogData();
        [XmlElement(ElementName = "HistData")]
        public HistData m_HistData = new HistData();

        public double KwNowDsp = 0;
        public double DlrNowDsp = 0;
        public double VrmsNowDsp = 0;
        public double DlrMtdDsp = 0;
        public double DlrMthProjDsp = 0;
        public double KwhMthProjDsp = 0;
        /// <summary>
        /// A bit set tested with the FLAG_ masks above; for example, 0x06 means the buzzer is on
        /// and the green LED is on.
        /// </summary>
        public byte Flags = 0;
        public double WattsNow1 = 0;
        public double WattsNow2 = 0;
        public double VrmsNow1 = 0;
        public double VrmsNow2 = 0;
        public double CurrentRate = 0;

        [XmlIgnore]
        private bool m_IsFree = false;
        [XmlIgnore]
        public bool IsFree {
            get { return m_IsFree; }
        }

        public EnergyPacket() {
        }

        /// <summary>
        /// Accepts len of 280 (firmware 8) or 282 (firmware 9) and logs and rejects any other
        /// length. Only len is checked, so packet must really hold that many bytes.
        /// </summary>
        public bool Load(byte[] packet, int len) {

            int packetSize = 282;
            // Reset first so that a firmware 9 packet arriving after a firmware 8 one is not
            // misread.
            FIRMWARE = 9;

            if (len == 280) {
                Logger.Debug( "FIRMWARE 8.x PACKET DETECTED");
                FIRMWARE = 8;
                packetSize = 280;
            } else {
                Logger.Debug( "FIRMWARE 9.x PACKET DETECTED");
            }
            if (len != packetSize) {
                Logger.Error("Packet of length: " + len + " discarded. Time: " + DateTime.Now.ToLongTimeString());
                return false;
            }

            // otherwise let's grab the computed packet data
            int idx = 0;

            // The first false stops the parse. The sections must load before the live values,
            // because WattsNow uses MeterCalib and the firmware 8 rate reads SetupData and
            // LogData.
            if (!m_SetupData.Load(packet))
                return false;
            if (!m_AlarmData.Load(packet))
                return false;
            if (!m_LogData.Load(packet))
                return false;
            if (!m_HistData.Load(packet))
                return false;

            idx = 249;
            // A signed little-endian word in hundredths: bytes 0x10,0x27 give 10000, which becomes
            // 100.00.
            KwNowDsp = (double)(packet[idx] + (Int16)(packet[idx + 1] * 256)) / 100.0f;
            idx += 2;
            DlrNowDsp = (double)(packet[idx] + (Int16)(packet[idx + 1] * 256)) / 100.0f;
            idx += 2;
            VrmsNowDsp = (double)(packet[idx] + (Int16)(packet[idx + 1] * 256)) / 10.0f;
            idx += 2;
            DlrMtdDsp = (double)(packet[idx] + (Int16)(packet[idx + 1] * 256)) / 10.0f;
            idx += 2;
            // This word has no Int16 cast, so it is read unsigned, 0 to 65535. KwhMthProjDsp on
            // the next line is also unsigned and is kept unscaled.
            DlrMthProjDsp = (double)(packet[idx] + packet[idx + 1] * 256) / 10.0f;
            idx += 2;
            KwhMthProjDsp = packet[idx] + packet[idx + 1] * 256;
            idx += 2;
            Flags = packet[idx];
            idx += 1;



            // With MeterCalib 1000 and a raw count of 100000, the result is 1 × 100000 × 0.016095
            // / 1000 = 1.6095.
            WattsNow1 = (double)m_SetupData.MeterCalib / 1000 * BitConverter.ToUInt32(packet, idx) * 0.016095 / 1000.0;
            idx += 4;
            WattsNow2 = (double)m_SetupData.MeterCalib / 1000 * BitConverter.ToUInt32(packet, idx) * 0.016095 / 1000.0;
            idx += 4;
            // A raw count of 6864000 gives 6864000 × 0.0001748 / 10 ≈ 119.98.
            VrmsNow1 = BitConverter.ToUInt32(packet, idx) * 0.0001748 / 10.0f;
            idx += 4;
            VrmsNow2 = BitConverter.ToUInt32(packet, idx) * 0.0001748 / 10.0f;
            idx += 4;

            // Firmware 9 sends the rate as a signed word at offset 278 in ten-thousandths, so 1150
            // gives 0.115. Firmware 8 has no such field, so the rate is computed from the clock
            // and the tariff.
            if (FIRMWARE == 8) {
                this.CurrentRate = CalculateCurrentRate(this, DateTime.Now);
            } else {
                this.CurrentRate = (double)BitConverter.ToInt16(packet, idx) / 10000f;
                idx += 2;

            }




            return true;
        }

        /// <summary>
        /// Calculates the rate for the specified date/time for the firmware 8 update
        /// </summary>
        /// <param name="ep"></param>
        /// <param name="nowDate"></param>
        /// <returns></returns>
        public static float CalculateCurrentRate(EnergyPacket ep, DateTime nowDate) {
            // Chooses a rate by plan type (1, 2 or 3) and by whether seasons are on, and returns
            // it divided by 10000. Plan type 0 and other values return 0.
            Logger.Info(nowDate.ToString()); 
            // Get current rate
            int planType = ep.m_SetupData.PlanType;
            bool ynSeason = ep.m_SetupData.ynSeason;

            // Summer runs from SummerStart up to but not including SummerEnd. With 152 and 274,
            // days 152 through 273 count as summer; when SummerStart is not below SummerEnd, no
            // day does.
            bool ynSummer = (nowDate.DayOfYear >= ep.m_SetupData.SummerStart && nowDate.DayOfYear < ep.m_SetupData.SummerEnd);

            // PT FLAT WINTER
            if (planType == 1 && ynSeason == false) {
                return ep.m_SetupData.KwhRate[0] / 10000.0f;
            }

            // PT TOU WINTER
            if (planType == 1 && ynSeason) {
                Logger.Info("PLAN TYPE 1 USE SEASONS");
                if (ynSummer) {
                    return ep.m_SetupData.KwhRate[1] / 10000.0f;
                } else {
                    return ep.m_SetupData.KwhRate[0] / 10000.0f;
                }
            }

            // PT RATES WINTER
            if (planType == 2 && ynSeason == false) {
                // Tiered by month-to-date kWh: rate i applies while KwhMtdSum is below breakpoint
                // i+1, and the last rate has no cap. With three rates, breakpoints 500 and 1000
                // and 700 kWh, the result is KwhRate[1].
                for (int i = 0; i < ep.m_SetupData.NumEnergyRates; i++) {
                    float rate = ep.m_SetupData.KwhRate[i] / 10000.0f;
                    if (i == ep.m_SetupData.NumEnergyRates - 1)
                        return rate;
                    if (ep.m_LogData.KwhMtdSum < ep.m_SetupData.KwhBreakPeakTimeRanges[i + 1])
                        return rate;

                }

            }

            // PT RATES TOU
            if (planType == 2 && ynSeason) {
                if (ynSummer == false) {
                    for (int i = 0; i < ep.m_SetupData.NumEnergyRates; i++) {
                        float rate = ep.m_SetupData.KwhRate[i] / 10000.0f;
                        if (i == ep.m_SetupData.NumEnergyRates - 1)
                            return rate;
                        if (ep.m_LogData.KwhMtdSum < ep.m_SetupData.KwhBreakPeakTimeRanges[i + 1])
                            return rate;

                    }

                }
                // SUMMER RATES
                if (ynSummer) {
                    // Summer tiers start at KwhRate index NumEnergyRates and are compared with
                    // breakpoints two places further on. With two rates, KwhRate[2] is checked
                    // against entry 4, and KwhRate[3] is the open last tier.
                    int ws = ep.m_SetupData.NumEnergyRates;
                    for (int i = ws; i < ws + ep.m_SetupData.NumEnergyRates; i++) {
                        float rate = ep.m_SetupData.KwhRate[i] / 10000.0f;
                        if (i == ws + ep.m_SetupData.NumEnergyRates - 1)
                            return rate;
                        if (ep.m_LogData.KwhMtdSum < ep.m_SetupData.KwhBreakPeakTimeRanges[i + 2])
                            return rate;
                    }

                }

            }

            // PT TIME OF USE WINTER
            if (planType == 3 && ynSeason == false) {
                // curTime is minutes since midnight. Rate idx owns four entries from 4*idx,
                // forming windows [s1,s2] and [s3,s4]; the second window is skipped when s3 equals
                // s4. A match returns KwhRate[idx+1], otherwise KwhRate[0]. Entries
                // 420,600,1020,1200 at 18:30 (1110) select KwhRate[1].
                int curTime = nowDate.Hour * 60 + nowDate.Minute;
                int numRates = ep.m_SetupData.NumEnergyRates;
                for (int idx = 0; idx < numRates; idx++) {
                    int start = 4 * idx;
                    int s1 = ep.m_SetupData.KwhBreakPeakTimeRanges[start];
                    int s2 = ep.m_SetupData.KwhBreakPeakTimeRanges[start + 1];
                    int s3 = ep.m_SetupData.KwhBreakPeakTimeRanges[start + 2];
                    int s4 = ep.m_SetupData.KwhBreakPeakTimeRanges[start + 3];
                    if (curTime >= s1 && curTime <= s2) {
                        return ep.m_SetupData.KwhRate[idx + 1] / 10000.0f;
                    }
                    if (s3 != s4 && curTime >= s3 && curTime <= s4) {
                        return ep.m_SetupData.KwhRate[idx + 1] / 10000.0f;
                    }
                }
                Logger.Info("================USING OFF PEAK  rate: " + ep.m_SetupData.KwhRate[0] / 10000.0);
                return ep.m_SetupData.KwhRate[0] / 10000.0f;
            }

            // PT TIME OF USE TOU
            if (planType == 3 && ynSeason) {
                if (ynSummer == false) {
                    int curTime = nowDate.Hour * 60 + nowDate.Minute;
                    int numRates = ep.m_SetupData.NumEnergyRates;
                    for (int idx = 0; idx < numRates; idx++) {
                        int start = 4 * idx;
                        int s1 = ep.m_SetupData.KwhBreakPeakTimeRanges[start];
                        int s2 = ep.m_SetupData.KwhBreakPeakTimeRanges[start + 1];
                        int s3 = ep.m_SetupData.KwhBreakPeakTimeRanges[start + 2];
                        int s4 = ep.m_SetupData.KwhBreakPeakTimeRanges[start + 3];
                        if (curTime >= s1 && curTime <= s2) {
                            return ep.m_SetupData.KwhRate[idx + 1] / 10000.0f;
                        }
                        if (s3 != s4 && curTime >= s3 && curTime <= s4) {
                            return ep.m_SetupData.KwhRate[idx + 1] / 10000.0f;
                        }
                    }
                    return ep.m_SetupData.KwhRate[0] / 10000.0f;
                }
                // SUMMER RATES
                if (ynSummer) {
                    int curTime = nowDate.Hour * 60 + nowDate.Minute;
                    int numRates = ep.m_SetupData.NumEnergyRates;
                    // Summer windows start at numRates*4, and walk is raised before each use, so
                    // window idx maps to KwhRate[numRates+2+idx] and the fallback is
                    // KwhRate[numRates+1]. With two rates, a match gives KwhRate[4] or KwhRate[5],
                    // and no match gives KwhRate[3].
                    int walk = numRates + 1;
                    for (int idx = 0; idx < numRates; idx++) {
                        walk++;
                        int start = (numRates * 4) + 4 * idx;
                        int s1 = ep.m_SetupData.KwhBreakPeakTimeRanges[start];
                        int s2 = ep.m_SetupData.KwhBreakPeakTimeRanges[start + 1];
                        int s3 = ep.m_SetupData.KwhBreakPeakTimeRanges[start + 2];
                        int s4 = ep.m_SetupData.KwhBreakPeakTimeRanges[start + 3];
                        if (curTime >= s1 && curTime <= s2) {
                            return ep.m_SetupData.KwhRate[walk] / 10000.0f;
                        }
                        if (s3 != s4 && curTime >= s3 && curTime <= s4) {
                            return ep.m_SetupData.KwhRate[walk] / 10000.0f;
                        }
                    }
                    return ep.m_SetupData.KwhRate[numRates + 1] / 10000.0f;
                }
            }


            // Also reached by tiered plans whose loop does not run because NumEnergyRates is 0.
            return 0f;
        }

    }



}
