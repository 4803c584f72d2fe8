/*
 * Builds the cost history of one load profile event type over a date range by reading its rows
 * from LP_EVENT_HISTORY in tick order and turning each row into an LPHistoryEvent. Each event
 * carries the minutes since the previous kept event and a cost that charges that span at the row's
 * currentRate times the kw that was running before it. The fields are XML elements, so an array of
 * these can be written out inside a report.
 */
using System;
using System.Collections;
using System.Data;
using TEDDataLogger.Util;

using System.Xml.Serialization;


namespace TEDDataLogger.Data.LoadProfile
{
	[XmlRoot("LoadProfileReport",Namespace="",IsNullable=false)]
	public class LPHistoryEvent : XMLObject
	{
		[XmlElement(ElementName="EventTypeName")]
		public string eventTypeName;
		[XmlElement(ElementName="EventDate")]
		public DateTime eventDate;
		[XmlElement(ElementName="EventKWUsed")]
		public float kwUsed;
		[XmlElement(ElementName="ElapsedMinutes")]
		public int minutes;
		[XmlElement(ElementName="KWHRate")]
		public float rate;
		[XmlElement(ElementName="Cost")]
		public float cost;
	
		public LPHistoryEvent()
		{
		}
		public override string ToString() 
		{
			return "LPHistoryEvent:eventTypeName="+eventTypeName+" eventDate="+eventDate+" kwUsed="+kwUsed;
		}
		public static LPHistoryEvent[] LoadHistoryEvents(DateTime startDate, DateTime endDate,
										string eventType, float initialRate) 
		{
			DatabaseManager db = DatabaseManager.GetInstance();
			//GetNewest of eventType prior to begin...
			string sStart = DatabaseManager.DateTimeToTickString(startDate);
			string sEnd = DatabaseManager.DateTimeToTickString(endDate);
			string safeEventType = (eventType ?? "").Replace("'", "''");

			// The range is half-open: rows at sStart are included and rows at sEnd are not, with
			// ticks compared as the text DatabaseManager produces.
			string sql =  "SELECT * FROM  LP_EVENT_HISTORY Where TICK >='"+
				sStart+"' AND TICK <'"+sEnd+"' AND NAME='"+safeEventType+"' order by tick;";
			Logger.Debug("Query:"+sql);
			DataTable dt = db.ExecuteQuery(sql);
			DataRow[] rows = dt.Select();
			if (rows.Length==0) 
			{
				return new LPHistoryEvent[0];
			}
			ArrayList result = new ArrayList();
			float prevWatts = 0;
			DateTime prevDateTime=DateTime.Now;
			int index = 0;
			foreach (DataRow row in rows) 
			{
				float kw = (float)row["kw"];
				// Drops a zero-kw row when nothing was running before it, so leading zeros and
				// repeated zero readings add no event, while a zero row after a nonzero one is
				// kept to close that span. This runs before initialRate is applied, so a zero
				// first row is dropped even when initialRate is set.
				if (kw==0&&prevWatts==0) 
				{
					continue;
				}
				LPHistoryEvent hevent = new LPHistoryEvent();
				hevent.eventTypeName = (string)row["name"];
				hevent.eventDate= DatabaseManager.TickStringToDateTime((string)row["tick"]);
				hevent.kwUsed = kw;
				// The first kept event measures from midnight of its own day, with initialRate
				// taken as the kw running since then; when initialRate is 0, its minutes and cost
				// stay 0.
				if (index==0) 
				{
					if (initialRate!=0) 
					{
						DateTime midnight = new DateTime(hevent.eventDate.Year,hevent.eventDate.Month,hevent.eventDate.Day,0,0,0);
						TimeSpan span = new TimeSpan(hevent.eventDate.Ticks-midnight.Ticks);
						hevent.minutes = (int)span.TotalMinutes;
						prevWatts = initialRate;
						prevDateTime = midnight;
					}
				} 
				else if (prevWatts ==0) 
				{
					hevent.minutes = 0;
				} 
				else if (prevDateTime < hevent.eventDate) 
				{
					Logger.Debug("CALC MINUTES "+index+" "+prevDateTime+" "+hevent.eventDate);
					TimeSpan span = new TimeSpan(hevent.eventDate.Ticks-prevDateTime.Ticks);
					hevent.minutes = (int)span.TotalMinutes;
					// A span under a minute rounds up only when it is over 30 seconds: 45 seconds
					// gives 1 minute, 20 seconds gives 0.
					if (hevent.minutes==0) 
					{
						if (span.Seconds>30) 
						{
							hevent.minutes = 1;
						}
					}
				} 
				else 
				{
					hevent.minutes = 0;
				}
				hevent.rate = (float)row["currentRate"];
				float hours = hevent.minutes/60.0f;
				// Cost charges the previous kw, not this row's: rate 0.12, prevWatts 2.0 and 90
				// minutes give 0.12 × 2.0 × 1.5 = 0.36.
				hevent.cost = hevent.rate * prevWatts * hours;
				hevent.cost = (float)Math.Round(hevent.cost,2);
				prevWatts = kw;
				prevDateTime = hevent.eventDate;
				result.Add(hevent);
				Logger.Debug(hevent.ToString());
				index++;
			}		
			
			return (LPHistoryEvent[])result.ToArray(typeof(LPHistoryEvent));
		}
	}
}
