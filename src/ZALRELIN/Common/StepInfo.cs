/*
 * Mutable record of one step: a status code, an info text, and start and end times, all set at
 * construction.
 */
using System;

namespace ZALRELIN.Common
{
    public class StepInfo
    {
        public DateTime starttime;
        public int status;
        public string info;
        public DateTime endtime;
        public StepInfo()
        {
            starttime = DateTime.Now;
            status = 0;
            info = string.Empty;
            endtime = DateTime.Now;
        }
    }
}
