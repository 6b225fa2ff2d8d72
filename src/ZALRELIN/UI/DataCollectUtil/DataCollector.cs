/*
 * Builds a named NorneLixUnit from chained Bulider calls and submits it in the background. Commit
 * adds the instance once to a static queue and signals an AutoResetEvent. On Windows the static
 * constructor starts a single thread-pool loop that waits on that event, drains the queue under
 * its lock, and sends each unit through DataCollectorHelper.SubmitDataCollector on a further pool
 * item. Each Bulider overload swallows exceptions and returns the same instance, so a failing
 * append only drops that entry. Objects are flattened by reflection into arrays and a fixed set of
 * integer and Boolean property types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Syromex.NORNELIX;
using ZALRELIN.Common;
using System.Reflection;
using ZALRELIN.Common.Res;

namespace ZALRELIN.UI.DataCollectUtil
{
    /// <summary>
    /// create data unit by builder and submit
    /// </summary>
    public class DataCollector
    {
        //wunit name
        string _dataName = null;
        //data unit
        NorneLixUnit _wunit = null;

        //signle queue
        private static Queue<DataCollector> _queueDataCollector = new Queue<DataCollector>();
        //event for wait and submit data
        private static AutoResetEvent _submitEvent = new AutoResetEvent(false);
        /// <summary>
        /// Maps property type names to how values are written: 0 and 1 append ToString, and 2
        /// writes a bool as 0 or 1. It is built once on first use and shared by all instances.
        /// </summary>
        private static Dictionary<string, int> _valueTypesDic = null;

        /// <summary>
        /// Set by Commit, so a second Commit does not queue the instance again.
        /// </summary>
        private bool _isCommited = false;
        /// <summary>
        /// Run in the static method
        /// </summary>
        static DataCollector()
        {
            // The consumer loop is started only on Windows; on other platforms no loop is started
            // here, and Commit only enqueues and signals.
            if (OSUtils.IsWindows)
            {
                //run thread
                System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                    {
                        WaitAndSubmitDataCollector();
                    });
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="dataName">data unit's name</param>
        public DataCollector(string dataName)
        {
            _dataName = dataName;
            _wunit = new NorneLixUnit(_dataName);
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="dataName">data unit's name</param>
        public DataCollector(Enum dataName)
        {
            _dataName = dataName.ToString();
            _wunit = new NorneLixUnit(_dataName); 
        }

        /// <summary>
        /// creat an object
        /// </summary>
        /// <param name="dataName"></param>
        /// <returns></returns>
        public static DataCollector Generator(string dataName)
        {
            // Static factory, equal to calling the constructor.
            return new DataCollector(dataName);
        }
        public static DataCollector Generator(Enum dataName)
        {
            return new DataCollector(dataName);
        }

        #region Bulider
        /// <summary>
        /// for string type 
        /// append data and return object self
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="value">value for key</param>
        /// <returns></returns>
        public DataCollector Bulider(string key, string value)
        {
            try
            {
                _wunit.Append(key, value);
                return this;
            }
            catch
            {
                return this;
            }
        }

        /// <summary>
        /// for datetime type 
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="value">value for key</param>
        /// <returns></returns>
        public DataCollector Bulider(string key, DateTime value)
        {
            try
            {
                _wunit.Append(key, value.ToString());
                return this;
            }
            catch
            {
                return this;
            }
        }

        /// <summary>
        /// for value type 
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="value">value for key</param>
        /// <returns></returns>
        public DataCollector Bulider<T>(string key, T value) where T : struct
        {
            //datetime datatype
            try
            {
                // DateTime is checked first and written through its default ToString, which uses
                // the current culture's format.
                if (typeof(DateTime) == typeof(T))
                {
                    _wunit.Append(key, value.ToString());
                    return this;
                } 
                
                // Booleans become "1" or "0": true gives "True", which is not "false" once
                // lower-cased, so it is written as "1".
                if (typeof(bool) == typeof(T) || typeof(bool) == typeof(T))
                {
                    //bool = false or true --> bool = 0 or 1;
                    _wunit.Append(key, (value.ToString().ToLower() == "false") ? "0" : "1");
                }
                else
                {
                    // Other value types use their ToString text.
                    _wunit.Append(key, value.ToString());
                }
                return this;
            }
            catch
            {
                return this;
            }
        }

        /// <summary>
        /// for item type 
        /// </summary>
        /// <param name="item">item</param>
        /// <returns></returns>
        public DataCollector Bulider<T>(T item) where T : class         
        {
            try
            {
                // A null item makes GetType throw inside ParseObjectToDataUnit, and the catch
                // returns the instance unchanged.
                this.ParseObjectToDataUnit<T>(item);
                return this;
            }
            catch
            {
                return this;
            }
        }

        /// <summary>
        /// for list type 
        /// </summary>
        /// <param name="itemList">item list</param>
        /// <returns></returns>
        public DataCollector Bulider<T>(List<T> itemList) where T : class
        {
            try
            {
                foreach (T item in itemList)
                {
                    // Each item has its own try, so one failing item does not stop the rest; a
                    // null list ends in the outer catch.
                    try
                    {
                        this.ParseObjectToDataUnit<T>(item);
                    }
                    catch { }
                }
                return this;
            }
            catch
            {
                return this;
            }
        }

        #endregion

        /// <summary>
        /// 提交DataCollector数据
        /// </summary>
        public void Commit()
        {
            if (!_isCommited)
            {
                // The queue's SyncRoot is the same lock the consumer loop holds while draining, so
                // enqueue and dequeue never overlap.
                lock (((System.Collections.ICollection)_queueDataCollector).SyncRoot)
                {
                    _isCommited = true;
                    _queueDataCollector.Enqueue(this);
                    _submitEvent.Set();
                }
            }
        }

        /// <summary>
        /// submit data
        /// </summary>
        static void WaitAndSubmitDataCollector()
        {
            // An AutoResetEvent folds several Set calls made before a wait into one wake-up.
            // Draining the whole queue on each wake-up keeps those extra collectors from being
            // left behind.
            while (_submitEvent.WaitOne())
            {
                try
                {
                    lock (((System.Collections.ICollection)_queueDataCollector).SyncRoot)
                    {
                        while (_queueDataCollector.Count > 0)
                        {
                            // dc is declared inside the loop, so each queued work item captures
                            // its own collector. Submissions run outside the lock, in no fixed
                            // order.
                            DataCollector dc = _queueDataCollector.Dequeue();

                            if (dc == null)
                                continue;
                            //异步提交
							System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                            {
                                DataCollectorHelper.SubmitDataCollector(dc._dataName, dc._wunit);
                            });
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// pars obj to wsunit
        /// </summary>
        /// <param name="item"></param>
        void ParseObjectToDataUnit<T>(T item) where T : class
        {
            // Reads every public property that GetProperties returns. Each property has its own
            // try, so a throwing getter skips only that property.
            System.Reflection.PropertyInfo[] PropertyInfos = item.GetType().GetProperties();

            foreach (System.Reflection.PropertyInfo pi in PropertyInfos)
            {
                try
                {
                    if (pi.PropertyType.IsArray) 
                    {
                        // An array property becomes one object array holding every non-null
                        // element under the property's name, with bools as 0 or 1. The array
                        // object is appended even when the property is null, and it is then empty.
                        NorneLixObject wobj = _wunit.CreateObjectArray();
                        Array arr = (Array)pi.GetValue(item, null);

                        if (arr != null)
                        { 
                            foreach (var aritem in arr)
                            {
                                if (aritem == null)
                                    continue;
                                if (aritem.GetType() == typeof(bool))
                                {
                                    object bolvalue = aritem;
                                    if (bolvalue != null)
                                    {
                                        wobj.Append(pi.Name, (bolvalue.ToString().ToLower() == "false") ? "0" : "1");
                                    } 
                                } 
                                else
                                {
                                    wobj.Append(pi.Name, aritem.ToString());
                                }
                            }
                        }
                        _wunit.Append(wobj);
                    }
                    else
                    {
                        object v = pi.GetValue(item, null);
                        if (v == null)
                            continue;
                        // The lookup uses the bare type name, so only the listed types are
                        // written. A string, DateTime or double property, or an int? whose name is
                        // Nullable`1, is skipped without error.
                        string typename = pi.PropertyType.Name;
                        #region 构建参数
                        //值类型判断,参数相应的处理
					    if (_valueTypesDic == null)
                        { 
                            _valueTypesDic = new Dictionary<string,int>(7);
                              {
					            _valueTypesDic.Add("Int32",0);
                                _valueTypesDic.Add("Int64",1);
					            _valueTypesDic.Add("Char",1);
                                _valueTypesDic.Add("Byte",1);
                                _valueTypesDic.Add("UInt32",1);
                                _valueTypesDic.Add("Int16",1);
                                _valueTypesDic.Add("Boolean",2);
                            };
                        }
					    int ivalueType;
					    if (_valueTypesDic.TryGetValue(typename, out ivalueType))
					    {
						    // Cases 0 and 1 write the same text; only case 2 converts the value.
						    switch (ivalueType)
						    {
							    case 0: //int32
								    _wunit.Append(pi.Name,v.ToString());
								    break;
							    case 1: //int64
								    _wunit.Append(pi.Name,v.ToString());
								    break;
							    case 2: //bool
								    _wunit.Append(pi.Name,(v.ToString().ToLower() == "false")?"0":"1");
								    break;
						    }
					    }
                        #endregion
                    }
                }
                catch { }
            }
        }
    }

}
