// Stand-in for the product's usage and log upload server (a web service this machine can't reach).
// It answers as an offline server would: nothing is sent, and each submit fails.
using System.Collections.Generic;
using Syromex.NORNELIX;

namespace ZALRELIN.UI.DataCollectUtil
{
    public static class DataCollectorHelper
    {
        /// <summary>Uploads a log file; offline, nothing is sent and the upload fails.</summary>
        public static bool SubmitLogFile(string logFilePath)
        {
            return false;
        }

        /// <summary>Submits a usage data unit; offline, nothing is sent.</summary>
        public static bool SubmitDataCollector(string action, CollectDataBase data)
        {
            return false;
        }

        /// <summary>Submits a data unit; offline, nothing is sent.</summary>
        public static bool SubmitDataCollector(string dataName, NorneLixUnit unit)
        {
            return false;
        }

        /// <summary>Hands the values of an action to the usage server for a later send; offline, nothing is kept.</summary>
        public static void WAFCollectData(string action, IDictionary<string, string> data)
        {
        }
    }
}
