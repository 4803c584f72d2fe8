/*
 * Holds one named setting whose value can be loaded from, and written back to, the database
 * through DatabaseManager. updateValue changes only the in-memory value and marks it dirty, so
 * SaveValue must follow to store it. LoadValue writes the current value into the database when the
 * name is not found there.
 */
#region Namespace Inclusions
using System;
using TEDDataLogger.Util;

#endregion

/*
 * SettingsNameValue is the base class for all of our Name Value Objects
 */
namespace TEDDataLogger.Data {
    public class SettingsNameValue {
        #region Members

        public string Name;
        public string Value;

        private bool isDirty = false;

        private bool autoSave = true;

        #endregion

        #region Constructors

        public SettingsNameValue() {
        }

        public SettingsNameValue(string name, string value) {
            // Names are upper-cased here, and a null name throws.
            Name = name.ToUpper();
            Value = value;
            autoSave = true;
        }

        public SettingsNameValue(string name, string value, bool autoSave) {
            Name = name.ToUpper();
            Value = value;
            this.autoSave = autoSave;
        }

        #endregion

        #region Others

        public bool updateValue(string value) {
            Logger.Debug("this.Value = " + this.Value + " value=" + value);
            if (Value != value) {
                Value = value;
                isDirty = true;
                Logger.Debug("Updated Value is " + this.Value);
                return true;
            } else {
                return false;
            }
        }

        public void LoadValue() {
            if (autoSave) {

                DatabaseManager dm = DatabaseManager.GetInstance();
                string value = dm.GetProperty(this.Name);
                // An empty string from GetProperty is taken to mean the name is absent, so the
                // current in-memory Value is written instead of read.
                if (value == "") {
                    // insert a new property
                    Logger.Debug("Property " + this.Name + " not in database. Inserting it now");
                    isDirty = true;
                    this.SaveValue();
                    return;
                }
                this.Value = value;
                isDirty = false;
            } else {
                isDirty = false;
            }
        }

        public void SaveValue() {
            if (isDirty && autoSave) {
                Logger.Debug(Name + ":" + autoSave);
                DatabaseManager dm = DatabaseManager.GetInstance();
                dm.PutProperty(Name, Value);
            }

            // Cleared even when nothing was written, so a setting with autoSave false drops its
            // pending change.
            isDirty = false;
        }

        #endregion
    }
}
