/*
 * Tracks the on/off stage of each load-profile event type and records every change as a row in
 * LP_EVENT_HISTORY. One lazily created instance builds one state table per event type when it is
 * constructed, and writes a zero-kW starting row for each type. CheckStateChange gives an incoming
 * LoadEvent to the first table that reports a change, sums that table's stage kW values, stores a
 * row and advances the state. ForceStateChange does the same for a table chosen by name, and
 * SignalRateChange writes a row for each table that is drawing power. Every method works on the
 * shared stateTables array, and RefreshEventTypes replaces that array as a whole.
 */
using System;
using System.Globalization;
using TEDDataLogger;
using TEDDataLogger.Util;
using TEDDataLogger.Data;


namespace TEDDataLogger.Data.LoadProfile
{
    public class LoadEventStateMonitor
    {
        private static LoadEventStateMonitor instance = null;
        /// <summary>
        /// Guards the lazy creation in GetInstance.
        /// </summary>
        private static string lockObject = "LoadEventStateMonitorlockObject";

        /// <summary>
        /// One table per event type, in the order GetEventTypes returned them; lookups below take
        /// the first match.
        /// </summary>
        private LoadEventStateTable[] stateTables;

        /// <summary>
        /// Creating the instance under the lock stops two threads from both constructing it; the
        /// first call also runs RefreshEventTypes, which reads the event types and writes rows to
        /// the database.
        /// </summary>
        public static LoadEventStateMonitor GetInstance()
        {
            lock (lockObject)
            {
                if (instance == null)
                {
                    Logger.Debug("Creating LoadEventStateMonitor");
                    instance = new LoadEventStateMonitor();
                }
            }
            return instance;
        }

        /// <summary>
        /// 
        /// This method returns an equipment status based on name
        /// @param String
        /// @return String
        /// </summary>
        public String GetApplianceStatus(String device)
        {
       
            // Names are compared with ==, so the match is exact and case-sensitive. With
            // stateIndex 0 the result is "OFF"; with stateIndex 1 and two states it is "ON"; with
            // stateIndex 1 and three states it is "ON - Stage 1"; with stateIndex 2 it is "ON -
            // Stage 2". A name with no table also gives "OFF".
            for (int i=0; i<stateTables.Length; i++)
            {
                if (stateTables[i].EventType.name == device)
                {
                    Logger.Debug("********************* " + device + ": " + stateTables[i].stateIndex + " l:" + stateTables[i].States.Length);
                    if (stateTables[i].stateIndex == 0)
                    {
                        return "OFF";
                    }
                    else if (stateTables[i].stateIndex==1 && stateTables[i].States.Length==2)
                    {
                        return "ON";
                    }
                    else
                    {
                        return "ON - Stage " + stateTables[i].stateIndex;
                    }

                }
                
            }			
            return "OFF";
        }


        /// <summary>
        /// Reached only through GetInstance, so the state tables are built once per process unless
        /// RefreshEventTypes is called again.
        /// </summary>
        private LoadEventStateMonitor()
        {
            RefreshEventTypes();
        }

        /// <summary>
        /// Doubles each single quote so a name stays inside its quoted SQL literal, so "Kid's Room"
        /// becomes "Kid''s Room"; null is returned as null.
        /// </summary>
        private static String EscapeSql(String value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Advances every table whose name matches, with no history row and no change to currentKw,
        /// unlike ForceStateChange.
        /// </summary>
        public void ForceStatusChange(String name, float rate)
        {
            for (int i = 0; i < stateTables.Length; i++)
            {
                if (stateTables[i].EventType.name == name)
                {
                    stateTables[i].IncrementState();
                }
            }
        }

        /// <summary>
        /// Tables with currentKw of zero are skipped. Each remaining table gets a row with its
        /// current kW tagged with oldRate, not newRate.
        /// </summary>
        public void SignalRateChange(float oldRate, float newRate)
        {
            Logger.Debug("Rate Change In Effect -------");
            for (int i=0; i<stateTables.Length; i++)
            {
                LoadEventStateTable stateTable = stateTables[i];
                if (stateTable.currentKw != 0)
                {
                    Logger.Debug("Rate Change In Effect ----- Updating " + stateTable.EventType.name);

                    String name = EscapeSql(stateTable.EventType.name);
                    // Invariant culture keeps a decimal point in the SQL text, so a culture with a
                    // decimal comma cannot turn 1.5 into two values.
                    String kw = stateTable.currentKw.ToString(CultureInfo.InvariantCulture);
                    String tick = DatabaseManager.DateTimeToTickString(DateTime.Now);
                    String currentRate = oldRate.ToString(CultureInfo.InvariantCulture);
                    String query = "INSERT INTO LP_EVENT_HISTORY(name, kw, tick, currentRate) values ('" + name + "'," + kw + ", '" + tick + "'," + currentRate + ");";
                    DatabaseManager dbm = DatabaseManager.GetInstance();
                    dbm.ExecuteQuery(query);
                }
            }
        }


        /// <summary>
        /// Replacing the array drops every earlier stateIndex and currentKw. Each type first gets a
        /// baseline row with kw 0 and rate 0. An empty type list leaves no tables, so status
        /// lookups give "OFF" and CheckStateChange changes nothing.
        /// </summary>
        public void RefreshEventTypes()
        {
            LoadProfileEventType[] eventTypes = LoadProfileTypeManager.GetEventTypes();
            stateTables = new LoadEventStateTable[eventTypes.Length];
            for (int i = 0; i < eventTypes.Length; i++)
            {
                String tick = DatabaseManager.DateTimeToTickString(DateTime.Now);
                String name = EscapeSql(eventTypes[i].name);
                String query = "INSERT INTO LP_EVENT_HISTORY(name, kw, tick, currentRate) values ('" + name + "',0, '" + tick + "',0);";
                DatabaseManager dbm = DatabaseManager.GetInstance();
                dbm.ExecuteQuery(query);
                stateTables[i] = new LoadEventStateTable(eventTypes[i]);
            }

        }

        /// <summary>
        /// Tables are tried in order, and the first one whose IsStateChange is true handles the
        /// event and returns, so later tables are not consulted. If none matches, lastEvent comes
        /// back unchanged.
        /// </summary>
        public LoadEvent CheckStateChange(LoadEvent lastEvent, EnergyPacket ep)
        {
            for (int i=0; i<stateTables.Length; i++)
            {
                LoadEventStateTable stateTable = stateTables[i];
                if (stateTable.IsStateChange(lastEvent))
                {
                    Logger.Debug("----------------------------------------------STATE CHANGE--------------------------------------");
                    // The tagged event replaces lastEvent so the caller receives the event
                    // carrying this type.
                    lastEvent = LoadEvent.AssignLoadProfileEventType(lastEvent, stateTable.EventType);
                    float kwValue = 0;
                    // The kW is summed from States[stateIndex] down to States[0] before the state
                    // advances. With States {0, 1.2, 0.8} and stateIndex 2, x=2 adds 0.8, x=1 adds
                    // 1.2 and x=0 adds 0, giving 2.0.
                    for (int x=stateTable.stateIndex; x>=0; x--)
                    {
                        float val = stateTable.States[x];
                        kwValue += val;
                        Logger.Debug("x:" + x + " stateIndex: " + stateTable.stateIndex + " val: " + val + " kwValue: " + kwValue);
                    }
                    stateTable.currentKw = kwValue;

                    //Save this event to the DATABASE
                    DatabaseManager dbm = DatabaseManager.GetInstance();
                    String tick = DatabaseManager.DateTimeToTickString(DateTime.Now);
                    String name = EscapeSql(stateTable.EventType.name);
                    String kw = kwValue.ToString(CultureInfo.InvariantCulture);
                    // The rate comes from the packet that went with this event and is narrowed to
                    // float for the SQL text.
                    float currentRate = (float)ep.CurrentRate;
                    String query = "INSERT INTO LP_EVENT_HISTORY(name, kw, tick, currentRate) values ('" + name + "'," + kw + ", '" + tick + "'," + currentRate.ToString(CultureInfo.InvariantCulture) + ");";
                    Logger.Debug("Using Query " + query);
                    dbm.ExecuteQuery(query);
                    // The state advances only after the row has been written with the sum for the
                    // old index.
                    stateTable.IncrementState();
                    return lastEvent;
                }
            }
            return lastEvent;
        }

        /// <summary>
        /// Uses the same kW sum and row as CheckStateChange, but picks the table by name and takes
        /// the rate from the current device manager's packet.
        /// </summary>
        public void ForceStateChange(String eventTypeName)
        {
            for (int i = 0; i < stateTables.Length; i++)
            {
                if (stateTables[i].EventType.name == eventTypeName)
                {
                    LoadEventStateTable stateTable = stateTables[i];
                    Logger.Info("Forcing State Change for " + eventTypeName);
                    float kwValue = 0;
                    for (int x = stateTable.stateIndex; x >= 0; x--)
                    {
                        float val = stateTable.States[x];
                        kwValue += val;
                        Logger.Debug("x:" + x + " stateIndex: " + stateTable.stateIndex + " val: " + val + " kwValue: " + kwValue);
                    }
                    stateTable.currentKw = kwValue;

                    //Save this event to the DATABASE
                    DatabaseManager dbm = DatabaseManager.GetInstance();
                    String tick = DatabaseManager.DateTimeToTickString(DateTime.Now);
                    String name = EscapeSql(stateTable.EventType.name);
                    String kw = kwValue.ToString(CultureInfo.InvariantCulture);
                    // With no device manager or no packet, the loop ends here. currentKw has
                    // already been updated, but no row is written and the state does not advance.
                    if (TEDDeviceManager.GetCurrentInstance() == null || TEDDeviceManager.GetCurrentInstance().m_EnergyPacket == null)
                    {
                        break;
                    }
                    float currentRate = (float)TEDDeviceManager.GetCurrentInstance().m_EnergyPacket.CurrentRate;
                    String query = "INSERT INTO LP_EVENT_HISTORY(name, kw, tick, currentRate) values ('" + name + "'," + kw + ", '" + tick + "'," + currentRate.ToString(CultureInfo.InvariantCulture) + ");";
                    Logger.Debug("Using Query " + query);
                    dbm.ExecuteQuery(query);
                    stateTable.IncrementState();
                    // Only the first table with this name is changed.
                    return;
                }
            }
        }


    }
}
