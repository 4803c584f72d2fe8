/*
 * Base class that serializes a subclass's public fields to indented XML through XmlSerializer on
 * its runtime type, plus static helpers that format numbers as text.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using TEDDataLogger.Util;

namespace TEDDataLogger.Data
{
	public class XMLObject
	{

		public static string formatDecimal(double decValue)
		{
			// Rounds up to two decimals, e.g. 1.231 becomes 1.24. The cents are first rounded to
			// six places, so 1.1 (110.00000000000001 cents) stays 1.10.
			decValue = Math.Ceiling(Math.Round(decValue * 100, 6)) / 100;

			return String.Format("{0:0.00}", decValue);
		}

		public static string formatWhole(double decValue)
		{
			// Rounds to the nearest whole number, e.g. 1.6 gives "2".
			return String.Format("{0:0}", decValue);
		}

		public static string formatCurrency(double decValue)
		{
			// Rounds down instead, e.g. 1.239 becomes 1.23; 1.13 (112.99999999999999 cents) stays
			// 1.13.
			decValue = Math.Floor(Math.Round(decValue * 100, 6)) / 100;

			return String.Format("{0:0.00}", decValue);
		}
		
		public String ToXML()
		{	
			Logger.Debug("TO XML CALLED-");
			try
			{
				MemoryStream ms = new MemoryStream();
				XmlSerializer xs = new XmlSerializer(this.GetType());
				// Encoding.UTF8 writes a byte order mark first, and GetString keeps it as the
				// string's leading character.
				XmlTextWriter xtw = new XmlTextWriter(ms, System.Text.Encoding.UTF8);
		
				// make the format pretty..
				xtw.Formatting = Formatting.Indented;
				xtw.Indentation = 4;
		
				xs.Serialize(xtw, this);
				string returnString = encoding.GetString(ms.ToArray());
		
				ms.Flush();
				ms.Close();
				ms.Dispose();

				Logger.Debug("TOXML: RETURNING STRING");
				return returnString;
			}
			catch(Exception e)
			{
				Logger.Error("TO XML Exception: " + e.Message, e);
				// Any failure is logged and rethrown as a plain Exception carrying only the
				// message.
				throw new Exception ("Critical Error Encountered: " + e.Message);
			}
		}
		
		/// <summary>
		/// Decodes the serialized bytes back into text.
		/// </summary>
		private static UTF8Encoding encoding = new UTF8Encoding();
	}
}
