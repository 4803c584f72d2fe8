/*
 * Holds one detected change in load, with its duration, kW delta, up/down flag and stage, and
 * turns it into XML through the inherited ToXML. AssignLoadProfileEventType copies an event under
 * a new name, because EventName is fixed once the object is built.
 */
using TEDDataLogger.Util;
using System.Xml.Serialization;

namespace TEDDataLogger.Data.LoadProfile 
{
	[XmlRootAttribute("LoadEvent", Namespace="", IsNullable=false)]
	public class LoadEvent : XMLObject
	{
		public const int UP_STAGE = 0;
		public const int DOWN_STAGE = 0;
		public const int NO_EVENT = -1;
		public const int EVENT = 0;
		public const int LONGEVENT = 1;

		[XmlElement(ElementName="Duration")]
		public int 		duration;

		[XmlElement(ElementName="Delta")]
		public float 	delta;

		[XmlElement(ElementName="UpDown")]
		public int 		updown;
		[XmlElement(ElementName="Stage")]
		public int 		stage;
		/// <summary>
		/// Readonly, so XmlSerializer leaves it out of the XML, and deserialized events keep the
		/// empty name set by the parameterless constructor.
		/// </summary>
		public readonly string EventName;
		
		public LoadEvent(int duration, float delta, int stage, string name)
		{	
			this.duration 	= duration;
			this.delta 		= delta;
			updown = 0;
			if(delta < 0)updown = 0;
			this.stage = stage;
			EventName = name;
		}
		
		public LoadEvent()
		{	//needed for Serialization
			this.delta = 0;
			this.duration = -1;
			this.EventName = "";
			this.stage = -1;
			this.updown = -1;
		}
		
		public static LoadEvent AssignLoadProfileEventType(LoadEvent loadEvent, LoadProfileEventType eventType)
		{
			return new LoadEvent(loadEvent.duration, loadEvent.delta, loadEvent.stage, eventType.name);
		}
	}
}
