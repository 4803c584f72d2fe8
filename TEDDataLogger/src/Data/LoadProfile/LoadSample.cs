/*
 * Records one reading at creation time, with raw kW and voltage plus kW normalized to 120 V.
 */
using System;
using TEDDataLogger.Util;

namespace TEDDataLogger.Data.LoadProfile
{
	public class LoadSample
	{
		public readonly DateTime Timestamp;
		public readonly double KWRaw;
		public readonly double VoltageRaw;
		public readonly double Kw;
		public readonly bool IsEvent;
		public readonly bool IsLongEvent;
		
		public LoadSample(double kwRaw, double voltageRaw)
		{
			KWRaw = kwRaw;
			VoltageRaw = voltageRaw;
			
			// 1.00 raw kW at 110 V gives 1.00 × (120/110)² ≈ 1.19 after rounding to hundredths.
			double res = Math.Pow((120/voltageRaw),2);
			Kw = Math.Round((kwRaw * res) * 100) / 100;
			
			Logger.Debug("LOAD SAMPLE:kwRaw: " + kwRaw + " voltageRaw: " + voltageRaw + " kw: " + Kw);
			
			Timestamp = System.DateTime.Now;
			IsEvent = false;
			IsLongEvent = false;
		}
	}
}
