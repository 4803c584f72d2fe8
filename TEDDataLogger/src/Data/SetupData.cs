/*
 * Decodes the tariff and meter configuration block of the packet, bytes 2 through 120, which ends
 * where AlarmData begins at 121. Load reads fixed offsets without a length check, so the buffer
 * must hold at least 121 bytes; EnergyPacket.Load checks the length before calling it.
 * EnergyPacket uses MeterCalib to scale wattage, and CalculateCurrentRate reads the plan, season
 * bounds, rates and ranges.
 */
using System;

namespace TEDDataLogger.Data {
    public class SetupData {
        /// <summary>
        /// Equals the number of bytes Load reads: 121 minus the start offset 2.
        /// </summary>
        public const int SETUP_LEN = 119;

        public Byte bits1 = 0;
        public bool ynSeason = false;  // true if this is  1 else 0 watch out for reverses
        public bool ynDLS = false;     // true if this is 2 else 0 watch out for reverses
        public byte PlanType = 0;        // 0 - 3
        public byte CountryCode = 0;     // 0-10

        public byte NumEnergyRates = 0;

        public short[] FixMonthlyCharge = new Int16[2];
        public short[] MinMonthlyCharge = new Int16[2];
        public short[] EnergySurcharge = new Int16[2];

        /// <summary>
        /// Holds kWh breakpoints for tiered plans, or minute windows, four per rate, for
        /// time-of-use plans. The summer set comes after the winter set.
        /// </summary>
        public short[] KwhBreakPeakTimeRanges = new Int16[32];
        /// <summary>
        /// Rates in ten-thousandths, so 1150 means 0.115.
        /// </summary>
        public short[] KwhRate = new Int16[10];

        public short SummerFixMonthlyCharge = 0;
        public short WinterFixMonthlyCharge = 0;

        public short SummerMinMonthlyCharge = 0;
        public short WinterMinMonthlyCharge = 0;

        public short SummerEnergySurcharge = 0;
        public short WinterEnergySurcharge = 0;

        /// <summary>
        /// Day-of-year bounds for summer: the start is inclusive and the end exclusive.
        /// </summary>
        public short SummerStart = 0;
        public short SummerEnd = 0;

        public short SalesTax = 0;
        public byte MeterReadDay = 0;    // 1 - 24

        /// <summary>
        /// Divided by 1000 when scaling wattage, so a value of 1000 leaves readings unchanged.
        /// </summary>
        public short MeterCalib = 0;
        public byte bits2 = 0;
        public bool isDualMTU = false;

        public byte[] MtuCode = new byte[2]; // MtuCode[0] and MtuCode[1]

        public byte PlanID = 0;
        public int CompanyID = 0;

        public int DateTime = 0;

        public SetupData() {
        }


        public bool Load(byte[] packet) {
            ////////////////////// TARIFF PLAN SETTINGS

            int idx = 0;

            idx = 2;

            bits1 = packet[idx];
            idx += 1;
            // bit 0 yrSeason        0 = No,           1 = YES,
            // bit 1 ynDaylightSavin 0 = No,           1 = YES,
            // bits 2-3 CalcType     0 = Summer,       1 = TOU,            2 = Rates,      3 = Time of Use,
            // bits 4-7 CountryCode  0 = US,           1 = Canada,

            ynSeason = (bits1 & 0x01) > 0;
            ynDLS = (bits1 & 0x02) > 0;
            // Dividing by 4 shifts bits 2-3 down. For example, bits1 0x0D gives ynSeason true,
            // ynDLS false, PlanType 3 and CountryCode 0.
            PlanType = (byte)((bits1 & 0x0C) / 4);
            CountryCode = (byte)((bits1 & 0xF0) / 16);

            NumEnergyRates = packet[idx];
            idx += 1;
           

            
            // Get the monthly charge
            
            FixMonthlyCharge[0] = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
            idx += 2;
            // Get the summer charge
            FixMonthlyCharge[1] = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
            idx += 2;
            // Entry 0 of each pair goes to the Summer field and entry 1 to the Winter field, so
            // the arrays and the named fields hold the same numbers.
            SummerFixMonthlyCharge = FixMonthlyCharge[0];
            WinterFixMonthlyCharge = FixMonthlyCharge[1];

            MinMonthlyCharge[0] = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
            idx += 2;
            MinMonthlyCharge[1] = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
            idx += 2;
            SummerMinMonthlyCharge = MinMonthlyCharge[0];
            WinterMinMonthlyCharge = MinMonthlyCharge[1];

            // Get the summer and Winter Energy Surcharge
            EnergySurcharge[0] = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
            idx += 2;
            EnergySurcharge[1] = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
            idx += 2;
            SummerEnergySurcharge = EnergySurcharge[0];
            WinterEnergySurcharge = EnergySurcharge[1];


            SummerStart = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
            idx += 2;
            SummerEnd = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
            idx += 2;

            // Get the Time Ranges
            for (int i = 0; i < 32; i++) {
                KwhBreakPeakTimeRanges[i] = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
                idx += 2;
            }
            // Get the rates
            for (int i = 0; i < 10; i++) {
                KwhRate[i] = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
                idx += 2;
            }

            SalesTax = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
            idx += 2;
            MeterReadDay = packet[idx];
            idx += 1;

            MeterCalib = (Int16)(packet[idx] + (Int16)(packet[idx + 1] * 256));
            idx += 2;
            bits2 = packet[idx];
            idx += 1;
            // bit 0, isDualMTU, '1 = Yes, 0 = No
            isDualMTU = (bits2 & 0x1) > 0;

            MtuCode[0] = packet[idx];
            idx += 1;
            MtuCode[1] = packet[idx];
            idx += 1;


            PlanID = packet[idx];
            idx += 1;

            // Four bytes are read lowest first into a signed int, so a top byte of 0x80 or more
            // makes it negative.
            CompanyID = (int)(packet[idx] + (Int32)(packet[idx + 1] * 256) + (Int32)(packet[idx + 2] * 256 * 256) + (Int32)(packet[idx + 3] * 65536 * 256));
            idx += 4;

            DateTime = (int)(packet[idx] + (Int32)(packet[idx + 1] * 256) + (Int32)(packet[idx + 2] * 256 * 256) + (Int32)(packet[idx + 3] * 65536 * 256));
            idx += 4;

            return true;
        }
    }
}
