/*
 * Keeps the application's settings in one shared object, each setting a SettingsNameValue that
 * pairs a name with a string value. GetInstance builds it on first use: InitializeData creates
 * every setting with its default, MapHashtable indexes those objects by name, and LoadSettings
 * asks each one to load its stored value. Lookups, updates, loads and saves all go through that
 * table, so it must be rebuilt whenever InitializeData or deserialization replaces the field
 * objects. ResetSettings deletes the stored rows and writes the defaults back. ReloadInstance
 * drops the shared object so the next GetInstance rebuilds it, while DeserializeObject builds a
 * separate object from XML and maps its table.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using TEDDataLogger.Util;

namespace TEDDataLogger.Data
{
	/// <summary>
	/// Summary description for Settings.
	/// </summary>
  [XmlRootAttribute("SettingsData", Namespace="",
  IsNullable=false)]
	public class SettingsData : XMLObject
	{
    /// <summary>
    /// Each public field holds one setting. InitializeData gives it its name and default,
    /// MapHashtable indexes it, and XmlSerializer reads and writes these public fields under their
    /// field names.
    /// </summary>
    public SettingsNameValue COMPort;
    public SettingsNameValue DataServerPort;
    public SettingsNameValue CurrentVersion;
    public SettingsNameValue KWNowMax;
    public SettingsNameValue KWNowScale;
    public SettingsNameValue KWTdyMax;
    public SettingsNameValue KWTdyScale;
    public SettingsNameValue KWMtdMax;
    public SettingsNameValue KWMtdScale;
    public SettingsNameValue KWProjMax;
    public SettingsNameValue KWProjScale;
    public SettingsNameValue KWAvgMax;
    public SettingsNameValue KWAvgScale;
    public SettingsNameValue DlrNowMax;
    public SettingsNameValue DlrNowScale;
    public SettingsNameValue DlrTdyMax;
    public SettingsNameValue DlrTdyScale;
    public SettingsNameValue DlrMtdMax;
    public SettingsNameValue DlrMtdScale;
    public SettingsNameValue DlrProjMax;
    public SettingsNameValue DlrProjScale;
    public SettingsNameValue DlrAvgMax;
    public SettingsNameValue DlrAvgScale;
    public SettingsNameValue CO2NowMax;
    public SettingsNameValue CO2NowScale;
    public SettingsNameValue CO2TdyMax;
    public SettingsNameValue CO2TdyScale;
    public SettingsNameValue CO2MtdMax;
    public SettingsNameValue CO2MtdScale;
    public SettingsNameValue CO2ProjMax;
    public SettingsNameValue CO2ProjScale;
    public SettingsNameValue CO2AvgMax;
    public SettingsNameValue CO2AvgScale;
    public SettingsNameValue VoltNowMax;
    public SettingsNameValue VoltNowScale;
    public SettingsNameValue HistorySecondsKeep;
    public SettingsNameValue HistoryMinutesKeep;
    public SettingsNameValue HistoryHoursKeep;
    public SettingsNameValue HistoryDaysKeep; 
    public SettingsNameValue EventLogDaysKeep;
    public SettingsNameValue EventHistoryDaysKeep; 
    public SettingsNameValue LastRead;
    public SettingsNameValue CO2Multiplier;
    public SettingsNameValue VoltHistoryBottom;
    public SettingsNameValue LowVrmsMTDValue;
    public SettingsNameValue LowVrmsMTDDate;
    
    /// <summary>
    /// Besides being stored, this value is passed to Logger.ChangeLoggingLevel on load and on
    /// update.
    /// </summary>
    public SettingsNameValue DebugLevel;


    /// <summary>
    /// Colors are kept as hex strings such as "0x000080", and nothing in this class parses them.
    /// </summary>
    public SettingsNameValue KWGraphColor;
    public SettingsNameValue VGraphColor;
    public SettingsNameValue M1KWGraphColor;
    public SettingsNameValue M1VGraphColor;
    public SettingsNameValue M2KWGraphColor;
    public SettingsNameValue M2VGraphColor;
    public SettingsNameValue SolarGraphColor;

    /// <summary>
    /// Display flags are the strings "TRUE" or "FALSE", not bools.
    /// </summary>
    public SettingsNameValue DisplayKWGraph;
    public SettingsNameValue DisplayVGraph;
    public SettingsNameValue DisplayM1KWGraph;
    public SettingsNameValue DisplayM1VGraph;
    public SettingsNameValue DisplayM2KWGraph;
    public SettingsNameValue DisplayM2VGraph;
    public SettingsNameValue DisplaySolarGraph;





    /// <summary>
    /// Holds the shared object. It is null until the first GetInstance call and again after
    /// ReloadInstance.
    /// </summary>
    [XmlIgnore]
    private static SettingsData instance;

    /// <summary>
    /// Maps each setting's Name to the same SettingsNameValue object the field holds, so a change
    /// made through the table shows in the field. It is not serialized and must be refilled with
    /// MapHashtable after the fields are replaced.
    /// </summary>
    [XmlIgnore]
    private Hashtable SettingsTable = new Hashtable();


    /// <summary>
    /// In order to make this class a true singleton,
    /// I have made the constructor PRIVATE. This should  prevent the
    /// class from being instantiated by any other class.
    /// The instance is obtained via the GetInstance() method below.
    /// </summary>
		private SettingsData()
		{
		}


    /// <summary>
    /// Singleton Method that will retrieve the single instance of this class
    /// if the instance has not been created, the GetInstance() method will take the
    ///  necessary action.
    /// </summary>
		public static SettingsData GetInstance()
		{
      // The object is built only on the first call, or the first call after ReloadInstance; later
      // calls return the same object.
      if (instance == null)
      {
        Logger.Info("Creating new Settings Instance");
        instance = new SettingsData();
        // The order matters: defaults must exist before MapHashtable reads their Name, and the
        // table must be filled before LoadSettings walks it and overwrites defaults with stored
        // values.
        instance.InitializeData();
        instance.MapHashtable();      // maps a list of all the settings.
        instance.LoadSettings();
      }

      return instance;
		}


    public static void ReloadInstance()
    {
      Logger.Info("Reloading Settings Instance");
      // Only the reference is cleared; nothing is loaded or saved here. Callers still holding the
      // old object keep using it, and the next GetInstance creates and loads a fresh one.
      instance = null;
    }

    /// <summary>
    /// Sets all of the default values for the settings
    /// </summary>
    protected void InitializeData()
    {
      Logger.Info("Initializing the data");

      // Every call creates new SettingsNameValue objects, so the table must be mapped again
      // afterwards. The first argument is the name used as the table key and can differ from the
      // field name, as with CurrentVersion stored as "Version" or KWNowMax as "KwNowMax".
      COMPort = new SettingsNameValue("COMPort", "COM1");
      DataServerPort = new SettingsNameValue("DataServerPort", "9090");
      CurrentVersion = new SettingsNameValue("Version", "1.0");
      KWNowMax = new SettingsNameValue("KwNowMax", "20");
      KWNowScale = new SettingsNameValue("KwNowScale", "1");
      KWTdyMax = new SettingsNameValue("KWTdyMax", "250");
      KWTdyScale = new SettingsNameValue("KWTdyScale", "10");
      KWMtdMax = new SettingsNameValue("KWMtdMax", "4000");
      KWMtdScale = new SettingsNameValue("KWMtdScale", "100");
      KWProjMax = new SettingsNameValue("KWProjMax", "4000");
      KWProjScale = new SettingsNameValue("KWProjScale", "100");
      KWAvgMax = new SettingsNameValue("KWAvgMax", "250");
      KWAvgScale = new SettingsNameValue("KWAvgScale", "1");
      DlrNowMax = new SettingsNameValue("DlrNowMax", "10");
      DlrNowScale = new SettingsNameValue("DlrNowScale", "1");
      DlrTdyMax = new SettingsNameValue("DlrTdyMax", "50");
      DlrTdyScale = new SettingsNameValue("DlrTdyScale", "5");
      DlrMtdMax = new SettingsNameValue("DlrMtdMax", "500");
      DlrMtdScale = new SettingsNameValue("DlrMtdScale", "50");
      DlrProjMax = new SettingsNameValue("DlrProjMax", "500");
      DlrProjScale = new SettingsNameValue("DlrProjScale", "50");
      DlrAvgMax = new SettingsNameValue("DlrAvgMax", "50");
      DlrAvgScale = new SettingsNameValue("DlrAvgScale", "1");
      CO2NowMax = new SettingsNameValue("CO2NowMax", "50");
      CO2NowScale = new SettingsNameValue("CO2NowScale", "5");
      CO2TdyMax = new SettingsNameValue("CO2TdyMax", "500");
      CO2TdyScale = new SettingsNameValue("CO2TdyScale", "10");
      CO2MtdMax = new SettingsNameValue("CO2MtdMax", "6000");
      CO2MtdScale = new SettingsNameValue("CO2MtdScale", "100");
      CO2ProjMax = new SettingsNameValue("CO2ProjMax", "6000");
      CO2ProjScale = new SettingsNameValue("CO2ProjScale", "200");
      CO2AvgMax = new SettingsNameValue("CO2AvgMax", "50");
      CO2AvgScale = new SettingsNameValue("CO2AvgScale", "5");
      VoltNowMax = new SettingsNameValue("VoltNowMax", "123");
      VoltNowScale = new SettingsNameValue("VoltNowScale", "1");
      HistorySecondsKeep =  new SettingsNameValue("HistorySecondsKeep", "172800");
      HistoryMinutesKeep =  new SettingsNameValue("HistoryMinutesKeep", "46080");
      HistoryHoursKeep =  new SettingsNameValue("HistoryHoursKeep", "17340");
      HistoryDaysKeep =  new SettingsNameValue("HistoryDaysKeep", "730");
      EventLogDaysKeep = new SettingsNameValue("EventLogDaysKeep", "5");
      EventHistoryDaysKeep = new SettingsNameValue("EventHistoryDaysKeep", "7300");
      CO2Multiplier = new SettingsNameValue("CO2Multiplier", "1.55");
      VoltHistoryBottom = new SettingsNameValue("VoltHistoryBottom", "117");
   
      // LastRead defaults to the current time in DateTime ticks, taken when this method runs. It
      // is the only setting built with a third argument, false.
      LastRead = new SettingsNameValue("LastRead", DateTime.Now.Ticks.ToString(), false);

      
      LowVrmsMTDValue = new SettingsNameValue("LowVrmsMTDValue", "0");
      LowVrmsMTDDate = new SettingsNameValue("LowVrmsMTDDate", "0");

      DebugLevel = new SettingsNameValue("DebugLevel", "WARN");

      KWGraphColor = new SettingsNameValue("KWGraphColor", "0x000080");
      VGraphColor = new SettingsNameValue("VGraphColor", "0x800000");
      M1KWGraphColor = new SettingsNameValue("M1KWGraphColor", "0x008080");
      M1VGraphColor = new SettingsNameValue("M1VGraphColor", "0x808000");
      M2KWGraphColor = new SettingsNameValue("M2KWGraphColor", "0x00FFFF");
      M2VGraphColor = new SettingsNameValue("M2VGraphColor", "0xFFFF00");

      SolarGraphColor = new SettingsNameValue("SolarGraphColor", "0x006600");

      DisplayKWGraph = new SettingsNameValue("DisplayKWGraph", "TRUE");
      DisplayVGraph = new SettingsNameValue("DisplayVGraph", "TRUE");
      DisplayM1KWGraph = new SettingsNameValue("DisplayM1KWGraph", "FALSE");
      DisplayM1VGraph = new SettingsNameValue("DisplayM1VGraph", "FALSE");
      DisplayM2KWGraph = new SettingsNameValue("DisplayM2KWGraph", "FALSE");
      DisplayM2VGraph = new SettingsNameValue("DisplayM2VGraph", "FALSE");
      DisplaySolarGraph = new SettingsNameValue("DisplaySolarGraph", "FALSE");



    }


    /// <summary>
    /// Maps the hashtable with all the settings
    /// </summary>
    private void MapHashtable()
    {
      Logger.Info("Resetting Has table");
      // Clearing first lets this run again after InitializeData or deserialization. Hashtable.Add
      // throws ArgumentException on a duplicate key, so two settings sharing a Name would fail,
      // and a null field throws NullReferenceException when its Name is read.
      SettingsTable.Clear();
      // Every setting field is added below. A field left out would not be loaded, saved, found or
      // updated by name.
      SettingsTable.Add(KWNowMax.Name, KWNowMax);
      SettingsTable.Add(KWNowScale.Name, KWNowScale);
      SettingsTable.Add(KWTdyMax.Name, KWTdyMax);
      SettingsTable.Add(KWTdyScale.Name, KWTdyScale);
      SettingsTable.Add(KWMtdMax.Name, KWMtdMax);
      SettingsTable.Add(KWMtdScale.Name, KWMtdScale);
      SettingsTable.Add(KWProjMax.Name, KWProjMax);
      SettingsTable.Add(KWProjScale.Name, KWProjScale);
      SettingsTable.Add(KWAvgMax.Name, KWAvgMax);
      SettingsTable.Add(KWAvgScale.Name, KWAvgScale);
      SettingsTable.Add(DlrNowMax.Name, DlrNowMax);
      SettingsTable.Add(DlrNowScale.Name, DlrNowScale);
      SettingsTable.Add(DlrTdyMax.Name, DlrTdyMax);
      SettingsTable.Add(DlrTdyScale.Name, DlrTdyScale);
      SettingsTable.Add(DlrMtdMax.Name, DlrMtdMax);
      SettingsTable.Add(DlrMtdScale.Name, DlrMtdScale);
      SettingsTable.Add(DlrProjMax.Name, DlrProjMax);
      SettingsTable.Add(DlrProjScale.Name, DlrProjScale);
      SettingsTable.Add(DlrAvgMax.Name, DlrAvgMax);
      SettingsTable.Add(DlrAvgScale.Name, DlrAvgScale);
      SettingsTable.Add(CO2NowMax.Name, CO2NowMax);
      SettingsTable.Add(CO2NowScale.Name, CO2NowScale);
      SettingsTable.Add(CO2TdyMax.Name, CO2TdyMax);
      SettingsTable.Add(CO2TdyScale.Name, CO2TdyScale);
      SettingsTable.Add(CO2MtdMax.Name, CO2MtdMax);
      SettingsTable.Add(CO2MtdScale.Name, CO2MtdScale);
      SettingsTable.Add(CO2ProjMax.Name, CO2ProjMax);
      SettingsTable.Add(CO2ProjScale.Name, CO2ProjScale);
      SettingsTable.Add(CO2AvgMax.Name, CO2AvgMax);
      SettingsTable.Add(CO2AvgScale.Name, CO2AvgScale);
      SettingsTable.Add(VoltNowMax.Name, VoltNowMax);
      SettingsTable.Add(VoltNowScale.Name, VoltNowScale);
      SettingsTable.Add(HistorySecondsKeep.Name, HistorySecondsKeep);
      SettingsTable.Add(HistoryMinutesKeep.Name, HistoryMinutesKeep);
      SettingsTable.Add(HistoryHoursKeep.Name, HistoryHoursKeep);
      SettingsTable.Add(HistoryDaysKeep.Name, HistoryDaysKeep);
      SettingsTable.Add(COMPort.Name, COMPort);
      SettingsTable.Add(CurrentVersion.Name, CurrentVersion);
      SettingsTable.Add(DataServerPort.Name, DataServerPort);
      SettingsTable.Add(EventLogDaysKeep.Name, EventLogDaysKeep);
      SettingsTable.Add(EventHistoryDaysKeep.Name, EventHistoryDaysKeep);
      SettingsTable.Add(LastRead.Name, LastRead);
      SettingsTable.Add(CO2Multiplier.Name, CO2Multiplier);
      SettingsTable.Add(VoltHistoryBottom.Name, VoltHistoryBottom);
      SettingsTable.Add(LowVrmsMTDValue.Name, LowVrmsMTDValue);
      SettingsTable.Add(LowVrmsMTDDate.Name, LowVrmsMTDDate);

      SettingsTable.Add(KWGraphColor.Name, KWGraphColor);
      SettingsTable.Add(VGraphColor.Name, VGraphColor);
      SettingsTable.Add(M1KWGraphColor.Name, M1KWGraphColor);
      SettingsTable.Add(M1VGraphColor.Name, M1VGraphColor);
      SettingsTable.Add(M2KWGraphColor.Name, M2KWGraphColor);
      SettingsTable.Add(M2VGraphColor.Name, M2VGraphColor);
      SettingsTable.Add(SolarGraphColor.Name, SolarGraphColor);

      SettingsTable.Add(DisplayKWGraph.Name, DisplayKWGraph);
      SettingsTable.Add(DisplayVGraph.Name, DisplayVGraph);
      SettingsTable.Add(DisplayM1KWGraph.Name, DisplayM1KWGraph);
      SettingsTable.Add(DisplayM1VGraph.Name, DisplayM1VGraph);
      SettingsTable.Add(DisplayM2KWGraph.Name, DisplayM2KWGraph);
      SettingsTable.Add(DisplayM2VGraph.Name, DisplayM2VGraph);
      SettingsTable.Add(DisplaySolarGraph.Name, DisplaySolarGraph);
      SettingsTable.Add(DebugLevel.Name, DebugLevel);



      
    }


    /// <summary>
    /// Clears everything and puts the data back to original install values. 
    /// </summary>
    public void ResetSettings()
    {
      Logger.Info("RESETTING TO DEFAULT SETTINGS");

      // Deletes every row of RDU_PROPERTIES through the shared DatabaseManager before the defaults
      // are written back. As a result, that table ends up holding only what SaveSettings writes.
      DatabaseManager dbm = DatabaseManager.GetInstance();
      string query = "DELETE FROM RDU_PROPERTIES;";
      dbm.ExecuteQuery(query);

      // InitializeData replaces the field objects, so the table is mapped again before
      // SaveSettings saves the objects it holds.
      InitializeData();
      MapHashtable();

      SaveSettings();
    }

    /// <summary>
    /// Loads all of the non-hardware specific settings
    /// </summary>
    public void LoadSettings()
    {
      // Walks the table, not the fields, so only mapped settings are loaded; each entry loads its
      // own value.
      ICollection keys = SettingsTable.Keys;

      foreach (string key in keys)
      {
        SettingsNameValue nameValue = (SettingsNameValue)SettingsTable[key];
        nameValue.LoadValue();

        // Compared with the exact string "DEBUGLEVEL", so the logging level changes here only when
        // the stored Name has that form. UpdateSetting upper-cases the name it is given instead.
        if (nameValue.Name == "DEBUGLEVEL" )
        {
          Logger.ChangeLoggingLevel(nameValue.Value);
        }

      }
    }



    /// <summary>
    /// Saves all of the non-hardware specific settings.
    /// </summary>
    public void SaveSettings()
    {
      // SaveValue is called on every mapped entry, whether or not its value changed.
      ICollection keys = SettingsTable.Keys;

      foreach (string key in keys)
      {
        SettingsNameValue nameValue = (SettingsNameValue)SettingsTable[key];
        nameValue.SaveValue();
      }
    }



    /// <summary>
    /// Updates an individual setting and saves it to the database
    /// </summary>
    public void UpdateSetting(string name, string value)
    {
      Logger.Debug("UPDATE SETTING: " +  name + " value=" + value);

      // The key is the upper-cased name, so the lookup succeeds only if the stored Name has that
      // form. An unknown name yields null, and the updateValue call then throws
      // NullReferenceException.
      SettingsNameValue nameValue = (SettingsNameValue)SettingsTable[name.ToUpper()];
      // updateValue reports whether the value differed. The result is only logged, and SaveValue
      // runs either way.
      bool updated = nameValue.updateValue(value);
      Logger.Debug(name + " is Changed = " + updated);
      // Upper-casing makes this check ignore case, so "DebugLevel" and "debuglevel" both change
      // the logging level at once.
      if ( name.ToUpper() == "DEBUGLEVEL" )
      {
        Logger.ChangeLoggingLevel(value);
      }
      nameValue.SaveValue();
    }


    /// <summary>
    /// Retrieves an individual setting by name
    /// </summary>
    public SettingsNameValue GetSetting(string name)
    {
      // Returns null for a name with no mapped entry. The key is upper-cased, as in UpdateSetting.
      return (SettingsNameValue)SettingsTable[name.ToUpper()];
    }




    /// <summary>
    /// Builds a separate SettingsData from XML text. It does not replace the shared instance and
    /// does not touch the database.
    /// </summary>
    public static SettingsData DeserializeObject(string xmlString)
		{
			Logger.Debug("Deserializing Object");
			System.Text.UTF8Encoding encoding=new System.Text.UTF8Encoding();
			byte[] byteArray = encoding.GetBytes(xmlString);
			MemoryStream memoryStream = new MemoryStream(byteArray); 
      
      XmlSerializer serializer = new XmlSerializer(typeof(SettingsData)); 
			
			XmlTextReader reader = new XmlTextReader(memoryStream);
      // With DTD processing prohibited, input containing a DOCTYPE throws instead of being
      // processed.
      reader.DtdProcessing = DtdProcessing.Prohibit;
      // No defaults are set on this path, so a setting element missing from the XML leaves its
      // field null, and MapHashtable below then throws on its Name.
      SettingsData settings = (SettingsData)serializer.Deserialize(reader); 
			// The table is XmlIgnore and comes back empty from the constructor; without this,
			// GetSetting and UpdateSetting would find nothing.
			settings.MapHashtable();
      memoryStream.Close();
      memoryStream.Dispose();
      reader.Close();
      return(settings);
		}




  }
}
