/*
 * Wraps the event types from LoadProfileTypeManager.GetEventTypes under one root element so the
 * whole set serializes as a single XML document. The list is fetched when the object is
 * constructed.
 */
using System.Xml.Serialization;

namespace TEDDataLogger.Data.LoadProfile
{
    [XmlRoot("LoadProfileEventTypeList", Namespace = "", IsNullable = false)]


    public class LoadProfileEventTypeList : XMLObject
    {
        public LoadProfileEventType[] LoadProfileEvents;
        public LoadProfileEventTypeList()
        {

            LoadProfileEvents = LoadProfileTypeManager.GetEventTypes();
        }
    }
}
