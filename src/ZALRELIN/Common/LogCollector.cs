/*
 * Collects named step results and key/value data, echoes each change into a file log, and hands
 * the data to DataCollectorHelper. GetStepInfo creates a step on first mention. SubmitCollectData
 * then copies each step into the data dictionary as "S:status I:info" and either submits at once
 * as a CollectDataBase or passes the dictionary to WAFCollectData. With an empty log path no
 * FileLoger exists, so every logging and log-file call does nothing, while data collection still
 * works.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Common.Res;
using System.Diagnostics;
using ZALRELIN.UI.DataCollectUtil;
using DataCollectUtil = ZALRELIN.UI.DataCollectUtil;

namespace ZALRELIN.Common
{
    public class LogCollector
    {
        private FileLoger _floger;
        private IDictionary<string, StepInfo> _stepInfos;
        private Dictionary<string, string> _infoDic;
        //datacollector data
        private string _logPath;
        private object _lockobj = new object();

        /// <summary>
        /// Only a non-empty path creates the file logger, with the five levels ORed together; the
        /// trace line is written either way.
        /// </summary>
        public LogCollector(string logPath)
        {
            Trace.WriteLine(Resources.LogCollectLogPath + logPath);
            if (!String.IsNullOrEmpty(logPath))
            {
                _floger = new FileLoger(LogLevel.Error | LogLevel.Warning | LogLevel.Message | LogLevel.Winner | LogLevel.Complexity, logPath);
                _logPath = logPath;
            }
            _infoDic = new Dictionary<string, string>();
            _stepInfos = new Dictionary<string, StepInfo>();
        }

        public void ResetData()
        {
            ResetSetpInfo();
            ResetDataValue(); 
        }

        protected void ResetSetpInfo()
        {
            _stepInfos.Clear();
        }

        protected void ResetDataValue()
        {
            _infoDic.Clear();
        }

		/// <summary>
		/// Recreates the file logger with its current level and path; without a logger it does
		/// nothing.
		/// </summary>
		protected void ResetLog()
		{
			if (_floger != null)
			{
				_floger = new FileLoger(_floger.Level, _logPath);
			}
		}

        /// <summary>
        /// Creates the step if it is unseen, overwrites its status and info, stamps the end time,
        /// and logs the change at Winner level.
        /// </summary>
        public void SetStepInfo(string step, int status, string info)
        {
            StepInfo si = GetStepInfo(step);

            si.status = status;
            si.info = info;
            si.endtime = DateTime.Now;

            Log(LogLevel.Winner, String.Format(Resources.LogCollectSetStepInfo, step, status, info));
        }

        public void SetStepInfo(Enum step, int status, string info)
        {
            SetStepInfo(step.ToString(), status, info);
        }

        /// <summary>
        /// Start and end get the same timestamp, so the step's span stays zero until SetStepEnd or
        /// SetStepInfo moves the end time.
        /// </summary>
        public void SetStepBegin(string step)
        {
            StepInfo si = GetStepInfo(step);

            si.endtime = si.starttime = DateTime.Now;

            Log(LogLevel.Winner, String.Format(Resources.LogCollectStepBegin, step, si.status, si.info));
        }

        public void SetStepEnd(string step)
        {
            StepInfo si = GetStepInfo(step);

            si.endtime = DateTime.Now;

            Log(LogLevel.Winner, String.Format(Resources.LogCollectStepEnd, step, si.status, si.info));
        }

        /// <summary>
        /// Get-or-create under _lockobj, so concurrent first calls for one name share a single
        /// StepInfo; an unknown name is added with default values.
        /// </summary>
        protected StepInfo GetStepInfo(string step)
        {
            lock (_lockobj)
            {
                if (_stepInfos.ContainsKey(step))
                {
                    return _stepInfos[step];
                }
                else
                {
                    StepInfo si = new StepInfo();
                    _stepInfos.Add(step, si);
                    return si;
                }
            }
        }

        /// <summary>
        /// Like GetStepInfo, but returns null for an unknown step instead of adding it.
        /// </summary>
        protected StepInfo FindStepInfo(string step)
        {
            lock (_lockobj)
            {
                if (_stepInfos.ContainsKey(step))
                {
                    return _stepInfos[step];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Step entries are merged into the data first, so a step overwrites any data value with
        /// the same key. Example: step "Copy" with status 2 and info "done" becomes "Copy" -&gt;
        /// "S:2 I:done".
        /// </summary>
        public void SubmitCollectData(string action, bool submitRightNow)
        {
            InitCollectData();

            if (submitRightNow)
            {
                CollectDataBase cdb = new CollectDataBase();

                foreach (KeyValuePair<string, string> item in _infoDic)
                {
                    cdb.Append(item.Key.ToString(), item.Value.ToString());
                }

                DataCollectUtil.DataCollectorHelper.SubmitDataCollector(action, cdb);
            }
            else
            {
                DataCollectUtil.DataCollectorHelper.WAFCollectData(action, _infoDic);
            }
        }

        /// <summary>
        /// submit the log file
        /// </summary>
        public void SubmitLogFile()
        {
            if (_floger != null)
            {
                DataCollectUtil.DataCollectorHelper.SubmitLogFile(_floger.LogPath);
            }
        }

        /// <summary>
        /// remove the log file
        /// </summary>
        public void RemoveLogFile()
        {
            // Delete failures, such as a locked file, are ignored.
            try
            {
                if (_floger != null)
                {
                    if (System.IO.File.Exists(_floger.LogPath))
                    {
                        System.IO.File.Delete(_floger.LogPath);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Organize collect data
        /// </summary>
        private void InitCollectData()
        {
            // Writes the log path as a log line only; nothing is added to the data dictionary
            // here.
            LogInfo(_logPath); //add than logpath value
            #region Step data
            if (_stepInfos != null)
            {
                foreach (string _key in _stepInfos.Keys)
                {
                    StepInfo value = _stepInfos[_key];
                    SetDataValue(_key, String.Format("S:{0} I:{1}", value.status, value.info));
                }
            }
            #endregion
        }

        public void SetDataValue(string key, string value)
        {
            // A null key or value is dropped silently, without logging.
            if (key == null || value == null)
                return;

            //add debug info
            Log(LogLevel.Winner, String.Format("{0}--->{1}", key, value));
            
            // An existing key is replaced, so the last value set wins.
            if (_infoDic != null)
            {
                //同一个对象,要替换
                if (_infoDic.ContainsKey(key))
                {
                    _infoDic[key] = value; 
                }
                else
                {
                    _infoDic.Add(key, value);
                }
            }
        }

        public void SetDataValue(Enum key, string value)
        {
            SetDataValue(key.ToString(), value);
        }

        /// <summary>
        /// Returns String.Empty for an unknown key, so an absent key and an empty value look the
        /// same; a null key makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public string GetDataValue(string key)
        {
            if (_infoDic.ContainsKey(key))
            {
                return _infoDic[key];
            }
            return String.Empty;
        }

        /// <summary>
        /// This method and the other logging methods do nothing when no file logger exists.
        /// </summary>
        public void LogInfo(string line)
        {
            if (_floger != null)
            {
                _floger.WriteLine(LogLevel.Winner, line);
            }
        }

        public void LogError(string line)
        {
            if (_floger != null)
            {
                _floger.WriteLine(LogLevel.Error, line);
            }
        }

        public void Log(LogLevel logLevel, string line)
        {
            if (_floger != null)
            {
                _floger.WriteLine(logLevel, line);
            }
        }

        public void Log(LogLevel logLevel, string[] lines)
        {
            if (_floger != null)
            {
                _floger.WriteLine(logLevel, lines);
            }
        }
    }
}
