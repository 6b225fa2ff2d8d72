/*
 * Runs an ADB command for one device and turns its lowercased output into a result. Known markers
 * raise the auth, offline or not-found exceptions, a success marker returns true, and anything
 * else returns false.
 */
using System;
using ZALRELIN.Device.Android;

namespace Support
{
    static class AdbExecutor
    {
        public static bool ExecuteAdbCommand(ZALRELIN.Device.IAsyncTaskExecution execution, string command, string deviceKey, out string output)
        {
            output = null;
            try
            {
                // The command is appended to a fixed prefix from the string table, so callers pass
                // only the command body.
                string parameter = StringTable.GetString(317);
                parameter += command;
                AdbHelper.Execute(execution, parameter, deviceKey, out output);
            }
            catch
            {

            }
            if (output != null)
            {
                // Checks run in order on the lowercased text, so the first matching marker wins
                // even if several appear.
                output = output.ToLower();
                if (output.Contains(StringTable.GetString(348)))
                {
                    throw new DeviceNeedAuthException();
                }
                else if (output.Contains(StringTable.GetString(387)))
                {
                    throw new AdbDeviceOfflineException();
                }
                else if (output.Contains(StringTable.GetString(416)))
                {
                    throw new DeviceNotFoundException();
                }
                else if (output.Contains(StringTable.GetString(449)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
