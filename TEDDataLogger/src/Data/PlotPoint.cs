/*
 * Carries one graph sample as public string fields: Date plus KW, VOLT, M1KW, M1VOLT, M2KW, M2VOLT
 * and SolarKW, the readings defaulting to "0".
 */
using TEDDataLogger.Util;

namespace TEDDataLogger.Data
{
	/// <summary>
	/// Summary description for PlotPoint.
	/// </summary>
	public class PlotPoint : XMLObject
  {
    public string Date = "";
    public string KW = "0";
    public string VOLT = "0";
    public string M1KW = "0";
    public string M1VOLT = "0";
    public string M2KW = "0";
    public string M2VOLT = "0";
    public string SolarKW = "0";

	
		public PlotPoint()
		{
		}
	}
}
