using System;
using TEDDataLogger.Data;
using TEDDataLogger.Util;
using System.Net.Sockets;
using System.Collections;
using System.Text;


namespace TEDDataLogger.Server
{
    public class SettingsDataRequest : DataServerRequest
    {
        // Constructor
        public SettingsDataRequest()
        {
        }
        // if the request is for a specific data object, handle it and return true, false if cannot handle request
        public static bool isHandler(string sRequest)
        {
            return sRequest.ToUpper().Contains("SETTINGSDATA");
        }
        public static bool handleRequest(string sRequest, ref Socket mySocket)
        {

            Hashtable nvc = ParseGetParameters(sRequest);

            foreach(String key in nvc.Keys){
                //ignore unique - it is a crude browser hack for strings that are the same
                if (key.ToUpper() != "UNIQUE" && key.ToUpper() != "ACTION")
                {
                    Logger.Debug("Updating Value for " + key);
                    TEDLoggerInstance.GetInstance().settingsData.UpdateSetting(key, GetRequestParameter(nvc, key));
                }
            }

            SettingsData settingsData = SettingsData.GetInstance();
            String aDataValues = settingsData.ToXML();
            aDataValues = aDataValues.Substring(1);
            System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
			Byte[] bSendData = encoding.GetBytes(aDataValues);
			SendHeader("HTTP/1.1", "text/xml", bSendData.Length, " 200 OK", ref mySocket);
            SendToBrowser(bSendData, ref mySocket);
            return true;
        }
    }
}
