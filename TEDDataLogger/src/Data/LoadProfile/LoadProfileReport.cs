/*
 * Assembles a load profile report for one event type. It first finds the kw in force just before
 * the start date, then loads the history events for the range using that kw as their starting
 * load. The initial kw has to be read first because LoadHistoryEvents uses it to cost the first
 * event.
 */
using System;
using System.Net.Sockets;
using TEDDataLogger.Util;
using System.Xml.Serialization;
using System.Data;

namespace TEDDataLogger.Data.LoadProfile
{
	[XmlRoot("LoadProfileReport",Namespace="",IsNullable=false)]
	public class LoadProfileReport : XMLObject
	{
		[XmlElement(ElementName="InitialKWUsed")]
		public float initialKW;
		[XmlElement(ElementName="HistoryEvents")]
		public LPHistoryEvent[] historyEvents;
		[XmlElement(ElementName="EventTypeName")]
		public string eventTypeName;
		[XmlElement(ElementName="StartDate")]
		public DateTime startDate;
		[XmlElement(ElementName="EndDate")]
		public DateTime endDate;

		public LoadProfileReport()
		{
		}
	
		public LoadProfileReport(DateTime startDate, DateTime endDate,string eventType)
		{
			// Adds a day because the history query excludes its end tick, so events on the given
			// end date are included; the stored endDate is the extended one.
			endDate = endDate.AddDays(1.0);
			this.eventTypeName = eventType;
			this.initialKW =getLastKwBefore(startDate,eventType);
			this.startDate=startDate;
			this.endDate=endDate;
			this.historyEvents = LPHistoryEvent.LoadHistoryEvents(
				startDate,endDate,eventType,initialKW);
		}
		private float getLastKwBefore(DateTime rundate,string eventType) 
		{
			string sRunDate = DatabaseManager.DateTimeToTickString(rundate);
			DatabaseManager db = DatabaseManager.GetInstance();
			string safeEventType = (eventType ?? "").Replace("'", "''");
			string sql = 
				"select MAX(tick) as MAXTICK from LP_EVENT_HISTORY where name='"+safeEventType+
				"' and tick < '"+sRunDate+"';";
			DataTable table = db.ExecuteQuery(sql);
			// Returns 0 when no earlier row exists or the maximum tick comes back empty, so the
			// first event starts with no load.
			if (table.Rows.Count==0) 
			{
				return 0.0f;
			}
			string maxTick = (string)table.Rows[0][0];
			if (maxTick == "")
			{
				return 0.0f;
			}
			string sql2 = "select kw from LP_EVENT_HISTORY where name='"+safeEventType+"' and tick='"+maxTick+"';";
			DataTable table2 = db.ExecuteQuery(sql2);
			return (float)table2.Rows[0]["kw"];

		}
	}
}
