/*
 * Builds an Excel SpreadsheetML workbook with one worksheet as a single string. Styles and column
 * widths must be added before Open, because Open writes them into the header; after Open, each row
 * is NewRow, SetCell calls, then EndRow, and Close ends the table before toXML returns the text. A
 * style is referred to by the index AddStyle returns, written in the XML as "s" plus index plus
 * 21, so index 0 becomes s21. Open discards anything built before it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;


namespace TEDDataLogger.Util
{
    class ExcelUtil
    {
        /// <summary>
        /// Bit flags for AddStyle, combined with bitwise OR, such as XLS_BOLD | XLS_HCENTER =
        /// 0x101; XLS_NOSTYLE (-1) passed as a style index writes a cell or row with no style.
        /// </summary>
        public static int XLS_NOSTYLE = -1;
        public static int XLS_HCENTER = 0x01;
        public static int XLS_HLEFT = 0x02;
        public static int XLS_HRIGHT = 0x04;
        public static int XLS_VTOP = 0x08;
        public static int XLS_VCENTER = 0x10;
        public static int XLS_VBOTTOM = 0x20;
        public static int XLS_WRAP = 0x40;
        public static int XLS_BORDER = 0x80; //frame                 
        public static int XLS_BOLD = 0x100;    // all fonts +half
        public static int XLS_LINE = 0x200;    // line under text           
        public static int XLS_ITALICS = 0x400;    // italics           
        public static int XLS_DATETIME = 0x800;    // datetime                 
        public static int XLS_CURRENCY = 0x2000;    // currency
         

         
        private List<string> Sizes;
        /// <summary>
        /// Column widths as invariant-culture strings; an empty entry makes Open write an autofit
        /// column.
        /// </summary>
        private List<string> Columns;
        /// <summary>
        /// Flag sets in the order added; the list index is the style index.
        /// </summary>
        private List<int> Styles;
        
        /// <summary>
        /// Accumulates the whole document; toXML returns it as it stands, so Close must come first.
        /// </summary>
        private String XMLString = "";
        public String toXML()
        {
            return XMLString;
        }
        
        public ExcelUtil()
        {
            Sizes = new List<string>();
            Columns = new List<string>();
            Styles = new List<int>();
            XMLString = "";
        }
        public void Open(int aLineCount, string sheetName)
        {
            XMLString = "";
            XMLString += "<?xml version=\"1.0\"?>\n"; // xml Header
            XMLString += "<?mso-application progid=\"Excel.Sheet\"?>\n"; // excel header
            XMLString += "<Workbook xmlns=\"urn:schemas-microsoft-com:office:spreadsheet\"\n"; // MS Namensraum
            XMLString += " xmlns:o=\"urn:schemas-microsoft-com:office:office\"\n"; // MS Namensraum
            XMLString += " xmlns:x=\"urn:schemas-microsoft-com:office:excel\"\n"; // MS Namensraum
            XMLString += " xmlns:ss=\"urn:schemas-microsoft-com:office:spreadsheet\">\n"; // MS Namensraum
            XMLString += " <Styles>\n"; // Styles (Begin)
            XMLString += "  <Style ss:ID=\"Default\" ss:Name=\"Normal\">\n";
            XMLString += "   <Alignment ss:Vertical=\"Bottom\"/>\n";
            XMLString += "  </Style>\n";
                // Write all styles
            for (int i = 0; i < Styles.Count; i++)
            {
                SetStyle(i);
            }
            XMLString += " </Styles>\n"; // Styles (End)
            XMLString += " <Worksheet ss:Name=\""+MakeXML(sheetName)+"\">\n"; // Table (Begin)
            // aLineCount is written as the table's row count, so it should equal the number of
            // NewRow calls that follow.
            XMLString += "  <Table ss:ExpandedColumnCount=\"" + Columns.Count + "\" ss:ExpandedRowCount=\"" + aLineCount + "\">\n";
                // Column Widths
            for (int i = 0; i < Columns.Count; i++)
            {
                if (Columns[i] != "") // write width
                {
                    XMLString += "   <Column ss:Width=\"" + Columns[i] + "\"/>\n";
                }
                else // Autowidth
                {
                    XMLString += "   <Column ss:AutoFitWidth=\"1\"/>\n";
                }
            }

        }
        public void Close()
        {
            // End of Table

            XMLString += "  </Table>\n";
            XMLString += " </Worksheet>\n"; // Table (End)
            XMLString += "</Workbook>\n"; // DOcument (End)
        }
        public void NewRow(int aStyle, float aHeight)
        {
            // Same numbering as SetStyle: style index 2 becomes s23.
            System.String styleID = (aStyle + 21).ToString();
            XMLString += "   <Row";
            if (aStyle >= 0)
            {
                XMLString += " ss:StyleID=\"s" + styleID + "\"";
            }
            // A height of 0 omits the attribute; invariant culture keeps a period as decimal
            // separator, so 12.5 stays "12.5".
            if(aHeight != 0)
            {
                XMLString += " ss:Height=\""+aHeight.ToString(CultureInfo.InvariantCulture)+"\"";
            }
            XMLString += ">\n"; // row start
        }
        public void EndRow()
        {
            XMLString += "   </Row>\n"; // row end
        }
        /// <summary>
        /// Writes one Style element for index aStyle; Open calls it once for each added style.
        /// </summary>
        public void SetStyle(int aStyle)
        {
            Logger.Debug("SET STYLE CALLED");
            String aBuf;
            System.String styleID = (aStyle + 21).ToString();

            XMLString += "  <Style ss:ID=\"s" + styleID + "\">\n";
            XMLString += "   <Alignment";
            aBuf = "";
            // When several horizontal flags are set the later check wins, so HCENTER with HRIGHT
            // gives Right; the vertical checks below work the same way, with Bottom winning over
            // Top and Center.
            if ((Styles[aStyle] & XLS_HCENTER) == XLS_HCENTER) aBuf = "Center";
            if ((Styles[aStyle] & XLS_HLEFT) == XLS_HLEFT) aBuf = "Left";
            if ((Styles[aStyle] & XLS_HRIGHT) == XLS_HRIGHT) aBuf = "Right";
            if (aBuf != "") XMLString += " ss:Horizontal=\"" + aBuf + "\"";

            aBuf = "";
            if ((Styles[aStyle] & XLS_VCENTER) == XLS_VCENTER) aBuf = "Center";
            if ((Styles[aStyle] & XLS_VTOP) == XLS_VTOP) aBuf = "Top";
            if ((Styles[aStyle] & XLS_VBOTTOM) == XLS_VBOTTOM) aBuf = "Bottom";
            if (aBuf != "") XMLString += " ss:Vertical=\"" + aBuf + "\"";

            if ((Styles[aStyle] & XLS_WRAP) == XLS_WRAP) XMLString += " ss:WrapText=\"1\"";

            XMLString += "/>\n";

            // Both number formats are written if both flags are set.
            if ((Styles[aStyle] & XLS_DATETIME) == XLS_DATETIME) XMLString += "  <NumberFormat ss:Format=\"m/d/yy\\ h:mm:ss;@\"/>";
            if ((Styles[aStyle] & XLS_CURRENCY) == XLS_CURRENCY) XMLString += "  <NumberFormat ss:Format=\"Currency\"/>";

            if ((Styles[aStyle] & XLS_BORDER) == XLS_BORDER)
            {
                XMLString += "   <Borders>\n";
                XMLString += "    <Border ss:Position=\"Bottom\" ss:LineStyle=\"Continuous\" ss:Weight=\"1\"/>\n";
                XMLString += "    <Border ss:Position=\"Left\" ss:LineStyle=\"Continuous\" ss:Weight=\"1\"/>\n";
                XMLString += "    <Border ss:Position=\"Right\" ss:LineStyle=\"Continuous\" ss:Weight=\"1\"/>\n";
                XMLString += "    <Border ss:Position=\"Top\" ss:LineStyle=\"Continuous\" ss:Weight=\"1\"/>\n";
                XMLString += "   </Borders>\n";
            }

            // No font size is set here, so the vertical alignment word is not written as one.
            aBuf = "";
            XMLString += "   <Font x:Family=\"Swiss\"";
            if(aBuf != "")
                XMLString += " ss:Size=\"" + aBuf + "\"";

            // Bold, underline and italic are independent and may all be combined.
            if ((Styles[aStyle] & XLS_BOLD) == XLS_BOLD) XMLString += " ss:Bold=\"1\"";
            if ((Styles[aStyle] & XLS_LINE) == XLS_LINE) XMLString += " ss:Underline=\"Single\"";
            if ((Styles[aStyle] & XLS_ITALICS) == XLS_ITALICS) XMLString += " ss:Italic=\"1\"";

            XMLString += "/>\n";
            XMLString += "  </Style>\n";
        }

        public String MakeXML(String aStr)
        {
            // Escape replaces the five XML special characters; the German umlauts and ß are then
            // written as numeric character references.
            aStr = System.Security.SecurityElement.Escape(aStr);
            aStr = aStr.Replace("ö", "&#246;");
            aStr = aStr.Replace("ä", "&#228;");
            aStr = aStr.Replace("ü", "&#252;");
            aStr = aStr.Replace("Ö", "&#214;");
            aStr = aStr.Replace("Ä", "&#196;");
            aStr = aStr.Replace("Ü", "&#220;");
            aStr = aStr.Replace("ß", "&#223;");
            return aStr;
        }
        public int AddStyle(int aBit)
        {
            Styles.Add(aBit);
            // Returns the index of the new style for NewRow and SetCell; the first style is 0.
            return Styles.Count - 1;
        }
        public void AddColumn(double awidth)
        {
            Columns.Add(awidth.ToString(CultureInfo.InvariantCulture));
        }
        public void SetCell(DateTime aData, int aStyle)
        {


            // SpreadsheetML DateTime cells take yyyy-MM-ddTHH:mm:ss with a 24-hour clock, so
            // 2:05:09 PM is written as 14:05:09.
            String dateStr = aData.ToString("yyyy-MM-dd") + "T" + aData.ToString("HH:mm:ss");
            SetCell("DateTime", dateStr, aStyle);
        }
        public void SetCell(String aData, int aStyle)
        {
            SetCell("String", MakeXML(aData), aStyle);
        }
        public void SetCell(Int32 aData, int aStyle)
        {
            SetCell("Number", aData.ToString(), aStyle);
        }
        public void SetCell(float aData, int aStyle)
        {
            // Invariant culture keeps a period as decimal separator whatever the machine's locale.
            SetCell("Number", aData.ToString(CultureInfo.InvariantCulture), aStyle);
        }

        public void SetCell(string type, float aData, int aStyle)
        {
            SetCell("Number", aData.ToString(CultureInfo.InvariantCulture), aStyle);
        }
        /// <summary>
        /// aData goes into the XML as given; only the string overload escapes it first through
        /// MakeXML.
        /// </summary>
        public void SetCell(String type, String aData, int aStyle)
        {
            // -1 writes the cell with no StyleID; other values map to the s-number that Open wrote
            // for that style index.
            if (aStyle > -1)
            {
                XMLString += "    <Cell ss:StyleID=\"s" + (aStyle + 21) + "\"><Data ss:Type=\"" + type + "\">" + aData + "</Data></Cell>\n";
            }
            else
            {
                XMLString += "    <Cell><Data ss:Type=\"" + type + "\">" + aData + "</Data></Cell>\n";
            }
        }
    }
}
