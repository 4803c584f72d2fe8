/*
 * Watches energy packets for step changes in load and turns each change into a LoadEvent.
 * ProcessSample compares each sample's normalized kW with the previous one. A jump beyond
 * EVENT_SENSITIVITY opens a candidate queue, later samples join it, and the third sample without a
 * jump closes it and calls ProcessEvent. ProcessEvent reduces the queue to a net kW change, lets
 * LoadEventStateMonitor classify it and stores the result in lastEvent.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TEDDataLogger.Util;

namespace TEDDataLogger.Data.LoadProfile 
{
	internal class LoadEventMonitor
	{
		/// <summary>
		/// Measured in kW and compared strictly, so a change of exactly this size does not count as
		/// a jump.
		/// </summary>
		public static float EVENT_SENSITIVITY = 0.1f; // 100 W DEFAULT

		private static LoadEventMonitor instance = null;
		private static string lockObject		 =			 "LoadEventMonitorlockObject";

		// Singleton
		public static LoadEventMonitor GetInstance()
		{
			lock(lockObject)
			{
				if(instance == null)
				{
					Logger.Debug("New Instance Created of LoadEventMonitor");
					instance = new LoadEventMonitor();
				}
			}
			return instance;
		}
		public static bool DEBUG_EVENT_LOG = false;
		
		public LoadEvent lastEvent = new LoadEvent();

		private bool collectingSample = false;
		private Queue<LoadSample> eventCandidate = new Queue<LoadSample>();
		private LoadSample lastSample;
		
		private int beatCount = 0;
		
		// INTERNAL CONSTRUCTOR FOR SINGLETON
		private LoadEventMonitor()
		{
			Logger.Debug("Creating Load Event Monitor");
		}

		public void SignalRateChange(float oldRate, float newRate)
		{
			Logger.Debug("RATE CHANGING FROM " + oldRate + " to " + newRate);
			LoadEventStateMonitor.GetInstance().SignalRateChange(oldRate, newRate);
		}
		
		public void ProcessSample(EnergyPacket ep)
		{
			LoadSample sample = new LoadSample(ep.KwNowDsp, ep.VrmsNowDsp);
			
			// initialize the variables if this is the first call.
			if(lastSample == null)
			{
				lastSample = sample;
			}				
			// On the first call lastSample is the sample itself, so the delta is 0 and no event
			// can start. Example: 1.00 kW then 1.15 kW gives -0.15, whose negation exceeds 0.1.
			float normalDelta = (float)(lastSample.Kw - sample.Kw);
			
			bool isDelta = normalDelta > EVENT_SENSITIVITY || normalDelta * -1 > EVENT_SENSITIVITY;
			
			if(!collectingSample && isDelta)
			{	// No Events Active
				// Event beginning !!!
				eventCandidate = new Queue<LoadSample>();
				// The sample before the jump is the baseline that ProcessEvent measures from; the
				// fresh queue has just dropped the previous event's samples.
				eventCandidate.Enqueue(lastSample);
				eventCandidate.Enqueue(sample);
				collectingSample = true;
				beatCount = 0;
			}
			else if(collectingSample && !isDelta)
			{	// Event collection currently active, we may be at the end!
				// Later jumps do not reset beatCount, so the quiet samples need not be
				// consecutive. The shortest event is five samples: the two opening ones plus three
				// quiet ones, the third arriving when beatCount is already 2.
				if(beatCount == 2)
				{
					Logger.Debug("BEAT COUNT: " + beatCount);
					// let the third record cross the threshold
					eventCandidate.Enqueue(sample);
					collectingSample = false;
					ProcessEvent(ep);
					beatCount = 0;
				}
				else
				{	// Possible trasient..we're still collecting
					eventCandidate.Enqueue(sample);
					beatCount++;
				}
			}
			else if(isDelta && collectingSample)
			{	// Event collection currently active, definate continue collection
				// (we are not at the end
				eventCandidate.Enqueue(sample);
			}
			
			lastSample = sample;
		}
		
		private void ProcessEvent(EnergyPacket ep)
		{
			Logger.Debug("Processing Event");
			LoadSample[] samples = eventCandidate.ToArray();
			
			Logger.Debug("Event Being processed with " + eventCandidate.Count + " elements");
			
			try
			{
				DatabaseManager dbm = DatabaseManager.GetInstance();

				int count = samples.Length; // SIZE OF THE EVENT
				string time = DatabaseManager.DateTimeToTickString(samples[0].Timestamp);
				
				float[] kw = new float[samples.Length];
				for(int i=0; i<samples.Length; i++)
				{
					// The normalized kW of each sample, so range below is the spread of the event.
					kw[i] = (float)samples[i].Kw;
				}
                
				float maxKw = 0;
				float minKw = 1000;
				Logger.Debug("---------------------EVENT DUMP------------------------");
				for(int i=0;i<samples.Length; i++)
				{
					if(maxKw < kw[i]) maxKw = kw[i];
					if(minKw > kw[i]) minKw = kw[i];
					Logger.Debug("NormalizedKw: " + samples[i].Kw + " RawKw: " + samples[i].KWRaw + " VoltageRaw: " + samples[i].VoltageRaw + " Time: " + samples[i].Timestamp.ToShortDateString() + " " + samples[i].Timestamp.ToLongTimeString()); 
				}
				
				float range = maxKw-minKw;
				// Net change from the baseline to the last sample, e.g. 1.00 kW to 2.50 kW gives
				// 1.50; range is instead the spread between the extremes.
				float sumAllDeltas = (float)(samples[samples.Length-1].Kw - samples[0].Kw);
				
				Logger.Debug("RANGE VALUE: " + range);
				Logger.Debug("EVENT VALUE: " +sumAllDeltas);
				Logger.Debug("---------------------END DUMP------------------------");
				
				lastEvent = new LoadEvent(0, sumAllDeltas, 1, "EVENT");
				
				// The state monitor may return a different event, which replaces the one just
				// built.
				lastEvent = LoadEventStateMonitor.GetInstance().CheckStateChange(lastEvent, ep);
				
				if(DEBUG_EVENT_LOG)
				{
					// Indexes five values, which every event has, since closing an event takes at
					// least five samples.
					string diffs = kw[0] + "," + kw[1] + "," + kw[2] + "," + kw[3] + "," + kw[4];
					// Single quotes are doubled so the name stays inside its SQL string literal.
					string eventName = (lastEvent.EventName ?? "").Replace("'", "''");
					string query = "INSERT INTO LP_EVENT_LOG(tick, kw1, kw2, kw3, kw4, kw5, count, range, diff, type) values ('" + time + "'," + diffs + ", " + count + "," + range + "," + sumAllDeltas + ", '" + eventName + "');";
					Logger.Debug ("Using Query " + query);
					dbm.ExecuteQuery(query);
					
					Logger.Debug ("ROW INSERTED");
				}
			}
			catch(Exception e)
			{
				Logger.Error("Exception logging data", e);
			}
		}
	}
}
