using System;

namespace TEDDataLogger
{
    /// <summary>
    /// Starts the logging service. An argument D2XX reads the RDU through the D2XX driver instead
    /// of the serial port.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0].ToUpper() == "D2XX")
            {
                TEDDeviceManager.USE_VCP_DRIVER = false;
            }
            TEDLoggerInstance logger = TEDLoggerInstance.GetInstance();
            logger.Initialize();
            logger.Run();
        }
    }
}
