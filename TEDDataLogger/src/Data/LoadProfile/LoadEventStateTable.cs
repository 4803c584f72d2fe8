/*
 * Holds the ordered power steps of one load profile event type and tracks which step an incoming
 * load change must match next. The constructor lists the positive up steps first, then the down
 * steps negated, skipping any that are zero or less. IsStateChange tests a delta against the
 * current step, and IncrementState advances, wrapping to the first step after the last.
 */
using System.Collections;
using System.Xml.Serialization;
using TEDDataLogger.Util;

namespace TEDDataLogger.Data.LoadProfile
{
	internal class LoadEventStateTable
	{
		public int stateIndex;
		public readonly LoadProfileEventType EventType;
		public readonly float[] States;
		public float currentKw;
		protected bool IsOn;


		public LoadEventStateTable(LoadProfileEventType et)
		{
			currentKw=0;
			EventType = et;
			ArrayList states = new ArrayList();
			stateIndex = 0;
			if (et.kw1up>0) 
			{
				states.Add(et.kw1up);
			}
			if (et.kw2up>0) 
			{
				states.Add(et.kw2up);
			}
			if (et.kw3up>0) 
			{
				states.Add(et.kw3up);
			}
			if (et.kw1down>0) 
			{
				states.Add(et.kw1down*-1);
			}
			if (et.kw2down>0) 
			{
				states.Add(et.kw2down*-1);
			}
			if (et.kw3down>0) 
			{
				states.Add(et.kw3down*-1);
			}
			States = (float[])states.ToArray(typeof(float));
			IsOn=false;
		}
		public bool IsStateChange(LoadEvent loadEvent) 
		{
			// A type whose steps are all zero has no states and never changes.
			if (States.Length == 0) return false;
			float scVal = States[stateIndex];
			// The band is ±variation percent of the step: step 1.5 with variation 10 accepts 1.35
			// to 1.65. For step -1.5 the bounds flip sign, so -1.35 down to -1.65 is accepted.
			float variance = scVal*(EventType.variation/100.0f);
				float LCH = scVal-variance;
			float UCH = scVal+variance;
			float newWatt = loadEvent.delta;
			bool isChange = ((newWatt >= LCH) && (newWatt <= UCH));
			if (scVal<0) 
			{
				isChange = ((newWatt <= LCH) && (newWatt >= UCH));
			}
			Logger.Debug("IS State Change: stageValue="+scVal+ " variance: "+variance+" LCH: "+LCH+ " "+newWatt+" "+UCH+" "+isChange);
			return isChange;
		}
		public bool IncrementState() 
		{
			stateIndex++;
			IsOn=true;
			if (stateIndex == States.Length) 
			{
				stateIndex = 0;
				IsOn=false;
				return true;
			}
			return false;
		}
	}
		
}
