/*
 * Tracks daily and month-to-date peak kW, peak spending and low and high voltage, and builds the
 * text-formatted dashboard snapshot that is sent as XML. PeakData keeps its eight PeakValue
 * objects in a Hashtable keyed by name. Each peakUpdate call first runs checkReset, which zeroes
 * the daily values when the date changes and the monthly ones when the month changes. It then
 * raises or lowers the peaks and writes them all to the database if any changed. DashboardData
 * reads an EnergyPacket and the current rate once in its constructor and turns every figure into
 * display text, and MonthHistoricalData holds one past month's totals.
 */
using System;
using System.Collections;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Data;
using TEDDataLogger.Util;

namespace TEDDataLogger.Data
{
	public class PeakData
	{

		/// <summary>
		/// Daily values pass false as the last argument and month-to-date values pass true; all
		/// start at zero, stamped with the construction time.
		/// </summary>
		public PeakValue peakKWToday = new PeakValue("peakKWToday",0.0,DateTime.Now,false);
		public PeakValue peakKWMTD = new PeakValue("peakKWMTD",0.0,DateTime.Now,true);
		public PeakValue peakSpentToday = new PeakValue("peakSpentToday",0.0,DateTime.Now,false);
		public PeakValue peakSpentMTD = new PeakValue("peakSpentMTD",0.0,DateTime.Now,true);
		public PeakValue peakLowVoltage = new PeakValue("peakLowVoltage",0.0,DateTime.Now,false);
		public PeakValue peakLowVoltageMTD = new PeakValue("peakLowVoltageMTD",0.0,DateTime.Now,true);
		public PeakValue peakHighVoltage = new PeakValue("peakHighVoltage",0.0,DateTime.Now,false);
		public PeakValue peakHighVoltageMTD = new PeakValue("peakHighVoltageMTD",0.0,DateTime.Now,true);
		[XmlIgnore]
		private Hashtable peakTable = new Hashtable(8);
		[XmlIgnore]
		private bool isDirty = false;
		[XmlIgnore]
		private bool firstResetCheck = true;
		private DateTime lastReset;
		public PeakData()
		{
			peakTable.Add(peakKWToday.name, peakKWToday);
			peakTable.Add(peakKWMTD.name, peakKWMTD);
			peakTable.Add(peakSpentToday.name, peakSpentToday);
			peakTable.Add(peakSpentMTD.name, peakSpentMTD);
			peakTable.Add(peakLowVoltage.name, peakLowVoltage);
			peakTable.Add(peakLowVoltageMTD.name, peakLowVoltageMTD);
			peakTable.Add(peakHighVoltage.name, peakHighVoltage);
			peakTable.Add(peakHighVoltageMTD.name, peakHighVoltageMTD);
		}
		/// <summary>
		/// Zeroes the four daily values and, when resetMonth is true, the four month-to-date values
		/// too, stamping each with the current time. It goes straight to PeakValue.updateValue and
		/// leaves isDirty alone, so the zeros reach the database only when a later peak change sets
		/// isDirty.
		/// </summary>
		public void resetValues(bool resetMonth)
		{
			((PeakValue)peakTable[peakKWToday.name]).updateValue(0.0,DateTime.Now);
			((PeakValue)peakTable[peakSpentToday.name]).updateValue(0.0,DateTime.Now);
			((PeakValue)peakTable[peakLowVoltage.name]).updateValue(0.0,DateTime.Now);
			((PeakValue)peakTable[peakHighVoltage.name]).updateValue(0.0,DateTime.Now);
			if (resetMonth) 
			{
				((PeakValue)peakTable[peakLowVoltageMTD.name]).updateValue(0.0,DateTime.Now);
				((PeakValue)peakTable[peakHighVoltageMTD.name]).updateValue(0.0,DateTime.Now);
				((PeakValue)peakTable[peakKWMTD.name]).updateValue(0.0,DateTime.Now);
				((PeakValue)peakTable[peakSpentMTD.name]).updateValue(0.0,DateTime.Now);
			}
		}
		private void checkReset()
		{
			DatabaseManager db = DatabaseManager.GetInstance();
			if (firstResetCheck) 
			{
				firstResetCheck = false;
				// The stored value must be a tick count that long.Parse accepts, or it throws. An
				// empty value is treated as a reset just now, so the first check on a fresh
				// database clears nothing.
				string resetVal = db.GetProperty("LAST_RESET_DATE");
				if (resetVal=="") 
				{
					resetVal = DateTime.Now.Ticks.ToString();   
				}
				long resetTval = long.Parse(resetVal);
				lastReset = new DateTime(resetTval);
			}

			// Any change of calendar date triggers the daily reset. The month values also reset
			// when the month differs or today is the 1st: a last reset on 31 March checked on 1
			// April resets both, while 4 June to 5 June resets only the daily values.
			if ((lastReset.Day != DateTime.Now.Day) ||
				(lastReset.Month != DateTime.Now.Month) ||
				(lastReset.Year != DateTime.Now.Year)) 
			{
				//decide if reset MTD too.
				bool doMonth = ((lastReset.Month != DateTime.Now.Month)||
					(DateTime.Now.Day == 1));
				lastReset = DateTime.Now;
				resetValues(doMonth);
				Logger.Debug("Resetting daily values:doMonth= "+doMonth);
				// Persisting the reset time lets a restart on the same day skip the reset.
				db.PutProperty("LAST_RESET_DATE",lastReset.Ticks.ToString());
			}

		}
		/// <summary>
		/// checkReset must come first so that a new day's reading is compared against zeroed values
		/// rather than yesterday's peaks. Peaks use strict comparisons, so an equal reading keeps
		/// the earlier date.
		/// </summary>
		public void peakUpdate(DateTime theDate,double kw,double dlr, double vls)
		{
			checkReset();
			if (kw>((PeakValue)peakTable[peakKWToday.name]).value) 
			{
				updateValue(peakKWToday,kw,theDate);
			}		
			if (kw>((PeakValue)peakTable[peakKWMTD.name]).value) 
			{
				updateValue(peakKWMTD,kw,theDate);
			}		
			if (dlr>((PeakValue)peakTable[peakSpentToday.name]).value) 
			{
				updateValue(peakSpentToday,dlr,theDate);
			}
			if (dlr>((PeakValue)peakTable[peakSpentMTD.name]).value) 
			{
				updateValue(peakSpentMTD,dlr,theDate);
			}

			// A low voltage of 0 means the value is unset, so the first reading seeds it. For
			// example, 0 followed by 118.2 stores 118.2, and a later 117.9 replaces it through the
			// lower-than checks below.
			if (((PeakValue)peakTable[peakLowVoltage.name]).value==0.0) 
			{
				updateValue(peakLowVoltage,vls,theDate);
			}		
			if (((PeakValue)peakTable[peakLowVoltageMTD.name]).value==0.0) 
			{
				updateValue(peakLowVoltageMTD,vls,theDate);
			}

			if (vls<((PeakValue)peakTable[peakLowVoltage.name]).value) 
			{
				updateValue(peakLowVoltage,vls,theDate);
			}		
			if (vls<((PeakValue)peakTable[peakLowVoltageMTD.name]).value) 
			{
				updateValue(peakLowVoltageMTD,vls,theDate);
			}

			if (vls>((PeakValue)peakTable[peakHighVoltage.name]).value) 
			{
				updateValue(peakHighVoltage,vls,theDate);
			}		
			if (vls>((PeakValue)peakTable[peakHighVoltageMTD.name]).value) 
			{
				updateValue(peakHighVoltageMTD,vls,theDate);
			}
			// store runs at most once per call, after all eight comparisons.
			if (isDirty) 
			{
				store();
			}
		}

		/// <summary>
		/// Every peak change must go through here so that isDirty is set; calling
		/// PeakValue.updateValue directly would leave the change unsaved by peakUpdate.
		/// </summary>
		private void updateValue(PeakValue peak, double value, DateTime theDate) 
		{
			isDirty=true;
			peak.updateValue(value,theDate);
			Logger.Info("Updating a new Peak Value "+peak.name+": "+peak.displayString);
		}
	
		/// <summary>
		/// Replaces each field with what DatabaseManager returns for it and clears isDirty.
		/// </summary>
		public void load() 
		{
			DatabaseManager db = DatabaseManager.GetInstance();
			peakKWToday = db.GetPeakProperty(peakKWToday);
			peakKWMTD = db.GetPeakProperty(peakKWMTD);
			peakSpentToday = db.GetPeakProperty(peakSpentToday);
			peakSpentMTD = db.GetPeakProperty(peakSpentMTD);
			peakLowVoltage = db.GetPeakProperty(peakLowVoltage);
			peakLowVoltageMTD = db.GetPeakProperty(peakLowVoltageMTD);
			peakHighVoltage = db.GetPeakProperty(peakHighVoltage);
			peakHighVoltageMTD = db.GetPeakProperty(peakHighVoltageMTD);
			isDirty=false;
		}
		/// <summary>
		/// Writes every entry in peakTable, changed or not, then clears isDirty; when nothing has
		/// changed the call does nothing.
		/// </summary>
		public void  store()
		{
			if (!isDirty) return;
			DatabaseManager db = DatabaseManager.GetInstance();
			IDictionaryEnumerator it = peakTable.GetEnumerator();
			while (it.MoveNext()) 
			{
				db.PutPeakProperty((PeakValue)it.Value);
			}
			isDirty=false;
		}
	}

	/// <summary>
	/// One past month's totals as display text, filled by the DashboardData constructor.
	/// </summary>
	[XmlRoot("MonthHistoricalData",Namespace="",IsNullable=false)]
	public class MonthHistoricalData  
	{
		public string Month;
		public string Year;
		public string Dlr;
		public string KwH;
		public MonthHistoricalData()
		{
		}
	}

	[XmlRoot("DashboardData",Namespace="",IsNullable=false)]
	public class DashboardData : XMLObject 
	{
		public string SumSpentToday;
		public string SumSpentMTD;
		public string CurrentRate;
		public string VrmsNowDsp="0.00";
		public string LoVrmsTdy;
		public string stLoVtimTdy;
		public string HiVrmsTdy;
		public string stHiVtimTdy;
		public string LoVrmsMtd;
		public string HiVrmsMtd;
		public string KwPeakTdy;
		public string DlrPeakTdy;
		public string KwPeakMtd;
		public string DlrPeakMtd;
		public string WattTdySum;
		public string KwhMtdCnt;
		public string LoVDayMtd;
		public string HiVdayMtd;
		public string DlrTdy;
		public string DlrMtd;
		public string DlrProj;
		public string DlrAvg;
		public string KWTdy;
		public string KWProj;
		public string KWMtd;
		public string KWAvg;
		public string DaysLeftInBillingCycle="0.00";
		public string PresentSpendingPerHour="0.00";	
		public string DlrNow="0.00";			
		public string KWNow="0.00";
		public string CO2Now;
		public string CO2Tdy;
		public string CO2Mtd;
		public string CO2Proj;
		public string CO2Avg;
		/// <summary>
		/// Starts as NUM_HISTORY_RECS empty slots; the EnergyPacket constructor replaces it with
		/// only the months that have a year set.
		/// </summary>
		public MonthHistoricalData[] PastMonthlyData= new MonthHistoricalData[HistData.NUM_HISTORY_RECS];
		public string LEDStatus;
		public string BuzzerStatus;

		public string IsDualMTU;
		public string MTU1WattsNow;
		public string MTU2WattsNow;
		public string MTU1CO2Now;
		public string MTU2CO2Now;
		public string MTU1DlrNow;
		public string MTU2DlrNow;
		public string MTU1VrmsNow;
		public string MTU2VrmsNow;

		/// <summary>
		/// BILLING_CYCLE is the fixed cycle length used to derive elapsed days; SECONDS_IN_MONTH is
		/// 30 × 86400 = 2592000.
		/// </summary>
		public const int BILLING_CYCLE = 30;
		public const int SECONDS_IN_DAY = 86400;
		public const int SECONDS_IN_MONTH = 2592000;

		/// <summary>
		/// XmlSerializer needs this parameterless constructor to create instances in
		/// DeserializeObject.
		/// </summary>
		public DashboardData()
		{
		}
		public DashboardData(EnergyPacket ep, float currentRate)
		{
			//First calculate the number of days
			//left in the current billing cycle and last
			//so that division by zero does not occur.
			int daysLeft = GetDaysLeftInBillingCycle(ep.m_SetupData.MeterReadDay);
			// daysLeft can exceed 30 in a 31-day month, which makes daysElapsed 0 or negative. The
			// clamp to 1 also keeps the averages from flipping sign. For example, 5 days left
			// gives 25 elapsed, and a KwhMtdSum of 500 then averages 20.0 per day.
			int daysElapsed = BILLING_CYCLE - daysLeft;		
			if (daysElapsed < 1)
				daysElapsed = 1;
		
			KWNow = string.Format("{0:0.000}", ep.KwNowDsp);
			DlrNow = formatDecimal(ep.DlrNowDsp);
			VrmsNowDsp = string.Format("{0:##0.0}", ep.VrmsNowDsp);
			DaysLeftInBillingCycle = string.Format("{0}", daysLeft);
			LoVrmsTdy = string.Format("{0:##0.0}", ep.m_LogData.LoVrmsTdy);
			stLoVtimTdy = ep.m_LogData.stLoVtimTdy;
			HiVrmsTdy = string.Format("{0:##0.0}", ep.m_LogData.HiVrmsTdy );
			stHiVtimTdy = ep.m_LogData.stHiVtimTdy;
			LoVrmsMtd = string.Format("{0:##0.0}", ep.m_LogData.LoVrmsMtd );
			HiVrmsMtd = string.Format("{0:##0.0}", ep.m_LogData.HiVrmsMtd );
			KwPeakTdy = string.Format("{0:0.000}", ep.m_LogData.KwPeakTdy );
			KwPeakMtd = string.Format("{0:0.000}", ep.m_LogData.KwPeakMtd );
			KWTdy = string.Format("{0:0.0}", ep.m_LogData.KWhrTdySum);
			KwhMtdCnt = string.Format("{0:0.000}", ep.m_LogData.KwhMtdCnt );
			KWMtd = formatWhole(ep.m_LogData.KwhMtdSum);
			KWProj = formatWhole(ep.KwhMthProjDsp);
			KWAvg = string.Format("{0:0.0}", (ep.m_LogData.KwhMtdSum/daysElapsed) );
			DlrPeakTdy = formatDecimal(ep.m_LogData.DlrPeakTdy );
			DlrPeakMtd = formatDecimal(ep.m_LogData.DlrPeakMtd );
			DlrTdy = formatDecimal(ep.m_LogData.DlrTdySum);
			DlrMtd = formatDecimal(ep.DlrMtdDsp );
			DlrProj = formatDecimal(ep.DlrMthProjDsp );
			DlrAvg = formatCurrency((ep.DlrMtdDsp/daysElapsed)  );
			WattTdySum = ep.m_LogData.WattTdySum.ToString();
			LoVDayMtd = ep.m_LogData.LoVDayMtd.ToString();
			HiVdayMtd = ep.m_LogData.HiVdayMtd.ToString();
			LoVrmsMtd = string.Format("{0:##0.0}", TEDLoggerInstance.GetInstance().LowVrmsMTDValue);
			DateTime loDate = TEDLoggerInstance.GetInstance().LowVrmsMTDDate;
			Logger.Debug("loDate is "+loDate);
			// These lines replace the LoVrmsMtd and LoVDayMtd values set from the log data above
			// with the logger's month low. The day is encoded as Month*32+(Day-1), so 5 March
			// gives 3*32+4 = 100.
			LoVDayMtd= (loDate.Month*32+(loDate.Day-1)).ToString();

			CurrentRate = string.Format("{0:0.0000}", currentRate );

			//this is not exactly accurate, but useful.
			double CO2multiplier = double.Parse(SettingsData.GetInstance().CO2Multiplier.Value);
			CO2Now = formatDecimal(ep.KwNowDsp*CO2multiplier);
			CO2Tdy = formatDecimal(ep.m_LogData.KWhrTdySum*CO2multiplier);
			CO2Mtd = formatDecimal(ep.m_LogData.KwhMtdSum*CO2multiplier);
			CO2Proj = formatDecimal(ep.KwhMthProjDsp * CO2multiplier);
			CO2Avg = formatDecimal((ep.m_LogData.KwhMtdSum*CO2multiplier)/daysElapsed);

			// The checks run green, yellow, then red, so when several flags are set the last match
			// wins and red takes precedence. With no LED flag set, LEDStatus stays null.
			if ((EnergyPacket.FLAG_GREENLED & ep.Flags) == EnergyPacket.FLAG_GREENLED)
			{
				LEDStatus="GREEN";
			}
			if ((EnergyPacket.FLAG_YELLOWLED & ep.Flags) == EnergyPacket.FLAG_YELLOWLED)
			{
				LEDStatus="YELLOW";
			}
			if ((EnergyPacket.FLAG_REDLED & ep.Flags) == EnergyPacket.FLAG_REDLED)
			{
				LEDStatus="RED";
			}
			BuzzerStatus="OFF";
			if ((EnergyPacket.FLAG_BUZZON & ep.Flags) == EnergyPacket.FLAG_BUZZON)
			{
				BuzzerStatus="ON";
			}

			
			//this part cycles through the historical monthly data, 
			//exposing the results.
			int nextIndex = ep.m_HistData.nextIndex;
			System.Collections.Generic.List<MonthHistoricalData> lstPastMonthlyData = new System.Collections.Generic.List<MonthHistoricalData>();
			// Walks the ring buffer backward starting from the slot before nextIndex and wrapping
			// from 0 to the last slot. For example, with nextIndex 0 the first record read is
			// NUM_HISTORY_RECS - 1.
			for (int i = 0; i < HistData.NUM_HISTORY_RECS; i++)
			{
				nextIndex--;
				if (nextIndex < 0)
					nextIndex = HistData.NUM_HISTORY_RECS - 1;
				MonthHistoricalData mhdata = new MonthHistoricalData();
				mhdata.Dlr=ep.m_HistData.Mnth[nextIndex].Dlr.ToString();
				mhdata.KwH=ep.m_HistData.Mnth[nextIndex].KwH.ToString();
				mhdata.Month=ep.m_HistData.Mnth[nextIndex].Month.ToString();
				// The year is built by joining strings: YearHigh 2 and YearLow 4 give "2024".
				// Slots with both parts zero are left out of the list.
				mhdata.Year="20"+ep.m_HistData.Mnth[nextIndex].YearHigh+ep.m_HistData.Mnth[nextIndex].YearLow;
				if ((ep.m_HistData.Mnth[nextIndex].YearHigh != 0) || (ep.m_HistData.Mnth[nextIndex].YearLow != 0))
					lstPastMonthlyData.Add(mhdata);
			}
            PastMonthlyData = lstPastMonthlyData.ToArray();

			//dual mtu support.
			if (ep.m_SetupData.isDualMTU) 
			{
				// Appends a literal 0 to the two-decimal text, so 1.5 becomes "1.500".
				MTU1WattsNow = string.Format("{0:##0.00}", ep.WattsNow1)+"0";
				MTU2WattsNow = string.Format("{0:##0.00}", ep.WattsNow2)+"0";
				MTU1VrmsNow = string.Format("{0:##0.0}", ep.VrmsNow1);
				MTU2VrmsNow = string.Format("{0:##0.0}", ep.VrmsNow2);
				MTU1CO2Now = string.Format("{0:##0.00}",ep.WattsNow1*CO2multiplier);
				MTU2CO2Now = string.Format("{0:##0.00}",ep.WattsNow2*CO2multiplier);
				// Each MTU's dollar figure multiplies its own WattsNow by currentRate.
				MTU1DlrNow = formatDecimal(ep.WattsNow1*currentRate);
				MTU2DlrNow = formatDecimal(ep.WattsNow2*currentRate);
				IsDualMTU = ep.m_SetupData.isDualMTU.ToString();
			} 
			else 
			{
				// Single-MTU mode copies the combined values into MTU1 and fixed zero strings into
				// MTU2; IsDualMTU stays null in this branch.
				MTU1CO2Now=CO2Now;
				MTU1DlrNow=DlrNow;
				MTU2CO2Now="0";
				MTU2DlrNow="0.00";
				MTU1WattsNow = KWNow;
				MTU2WattsNow = "0.000";
				MTU1VrmsNow = VrmsNowDsp;
				MTU2VrmsNow="0.0";
			}
		}
		/// <summary>
		/// Counts whole days from today's midnight to the next meter read date. For example,
		/// meterReadDay 14 becomes day 15. On the 10th that gives 5 days, on the 15th itself it
		/// gives 0, and on the 20th it moves to the 15th of next month, which is 25 days in a
		/// 30-day month.
		/// </summary>
		private static int GetDaysLeftInBillingCycle(int meterReadDay)
		{
			//returns the number of 
			//days remaining in the billing cycle.
			meterReadDay++;  //0-29 is the Meter Read Date. To deal with next billing cycle, add 1.

			// step 1: make sure if given MeterReadDate is set at 30 and february has 28 days, set MeterReadDate correctly
			int daysInMonth = DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month);
			if (meterReadDay > daysInMonth)
			{
				Logger.Debug("Meter Ready Date is set for " + meterReadDay + ". Value being changed to " + daysInMonth);
				meterReadDay = daysInMonth;
			}

			// step 2: get TimeSpan to next billing cycle, in other words how many days the meter is read
			// NOTE: all 3 variables below are local times which make this calculation timezone independent!
			DateTime currentTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
			DateTime nextMeterRead = new DateTime(currentTime.Year, currentTime.Month, meterReadDay, 0, 0, 0);
			if (meterReadDay < currentTime.Day) // if we are after the date when the bill is read move to the next month
				nextMeterRead = nextMeterRead.AddMonths(1);
			TimeSpan daysLeftTimeSpan = nextMeterRead - currentTime;
 			
			return (int)daysLeftTimeSpan.TotalDays;
		}
		private double Max(double d1,double d2) 
		{
			if (d1>d2) return d1;
			return d2;
		}

		/// <summary>
		/// Encodes the text as UTF-8 bytes and parses it with an XmlTextReader whose XmlResolver is
		/// null, so no external references are resolved while reading. XmlSerializer builds the
		/// DashboardData and throws on XML it cannot read.
		/// </summary>
		public static DashboardData DeserializeObject(string xmlString)
		{
			Logger.Debug("Deserializing Dashboard Data Object");
			UTF8Encoding enc = new UTF8Encoding();
			byte[] stringData = enc.GetBytes(xmlString);
			System.IO.MemoryStream memStream = new System.IO.MemoryStream( stringData );
			System.Xml.Serialization.XmlSerializer serializer =
				new System.Xml.Serialization.XmlSerializer(typeof(DashboardData));
			XmlTextReader rdr = new XmlTextReader(memStream);
			rdr.XmlResolver = null;
			DashboardData instance = (DashboardData)serializer.Deserialize( rdr );
			memStream.Close();
			memStream.Dispose();
			rdr.Close();
			return instance;
		}
	}

}
