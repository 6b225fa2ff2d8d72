namespace ZALRELIN.Configuration.MT
{
    /// <summary>
    /// The store of the device limit: the destinations copied to, as "IMEI:count|…", and the business
    /// licence's email, both kept in the program's settings (ZalrelinConfig.System).
    /// </summary>
    public static class LimitCommonUtil
    {
        public static string GetDeviceInfosFromRegedit()
        {
            return ZalrelinConfig.AppConfig.System.limitDeviceInfo;
        }

        public static void SetDeviceInfosFromRegedit(string deviceInfos)
        {
            ZalrelinConfig.AppConfig.System.limitDeviceInfo = deviceInfos;
        }

        public static string GetBusinessEmailFromRegedit()
        {
            return ZalrelinConfig.AppConfig.System.BusinesslimitDeviceEmail;
        }
    }
}
