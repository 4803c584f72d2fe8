/*
 * Holds a named peak reading with the time it occurred and a display text. updateValue needs isMTD
 * set first, as the constructor does: with it the text shows the date, otherwise the time, such as
 * "4.6 at 3:15 PM" for 4.56.
 */
using System;

namespace TEDDataLogger.Data
{
    public class PeakValue
    {
        public String name;
        public double value;
        public DateTime date;
        public Boolean isMTD;
        public String displayString;


        public PeakValue() { }

        public PeakValue(String name, double value, DateTime theDate, Boolean isMTD)
        {
            this.name = name;
            this.isMTD = isMTD;
            updateValue(value, theDate);
        }

        public void updateValue(double value, DateTime theDate)
        {
            String fixedDate = theDate.ToShortTimeString();

            if (isMTD)
            {
                fixedDate = theDate.ToShortDateString();
            }

            this.displayString = String.Format("{0:0.0}", value) + " at " + fixedDate;
            this.value = value;
            this.date = theDate;
        }
    }
}
