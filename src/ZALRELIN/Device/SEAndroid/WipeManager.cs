/*
 * Runs a device wipe as one background task that walks the selected categories in fixed order:
 * removing non-system apps, clearing music and video, clearing photos, waiting on a
 * device-reported erase, clearing messages, contacts, calls and calendar before a factory reset,
 * and a final factory reset. Each step runs only when its flag is set in the category mask and all
 * earlier steps succeeded, and most also check the cancel flag before starting. Steps report
 * through OnStepChanged and OnProgress, and the overall result goes to DoComplete.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Xml;
using ZALRELIN.Device.Android;
using Support;
using App.Sms;

namespace ZALRELIN.Device.SEAndroid
{
    public class WipeManager : IWipeManager
    {
        private AndroidDevice _device;

        internal WipeManager(AndroidDevice device)
        {
            this._device = device;
        }

        #region IWipeManager 成员
        /// <summary>
        /// Starts the wipe at once and returns the running task, which the caller can wait on or
        /// cancel.
        /// </summary>
        public IAsyncTask FullWipe(WipeLevel level, WipeCategory category, SyncCompletedHandler callback,
            WipeStepChangedEventHandler stepChanged, object state)
        {
            WipeTask task = new WipeTask(_device, category, callback, stepChanged, state);
            task.Start(false);
            return task;
        }

        /// <summary>
        /// Partial wipes and backup decryption are not offered by this manager; both throw
        /// NotSupportedException.
        /// </summary>
        public IAsyncTask PartWipe(WipeLevel level, WipeSomeCategory somecategory, SyncCompletedHandler callback,
            WipeStepChangedEventHandler stepChanged, object state)
        {
            throw new NotSupportedException();
        }

        public bool DeEncryBackup(string backupPassword)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Holds the category mask and callbacks for one wipe run. _cancelRequested is the only
        /// field that outside callers change, and they do so through Cancel.
        /// </summary>
        class WipeTask : AsyncTask
        {        
            private AndroidDevice _device;
            private WipeCategory _category;
            private SyncCompletedHandler _callback;
            private WipeStepChangedEventHandler _stepChanged;
            private object _state;
            private bool _cancelRequested;
            private WipeStep _lastStep;
            public WipeTask(AndroidDevice device, WipeCategory category,
                SyncCompletedHandler callback, WipeStepChangedEventHandler stepChanged,
                object state)
                : base(callback, state)
            {
                this._device = device;

                this._category = category;
                this._callback = callback;
                this._stepChanged = stepChanged;
                this._state = state;
            }
            /// <summary>
            /// Only sets a flag: the current step finishes, while later steps and the polling loops
            /// see the flag and stop.
            /// </summary>
            public override void Cancel()
            {
                _cancelRequested = true;
            }
            bool WorkTask()
            {
                // succeed gates every later step, so after a failure the remaining steps neither
                // run nor report progress. A cancelled step still reports its closing progress
                // value.
                bool succeed = true;
                #region 卸载第三方应用
                // Under the Sms flag this step removes every non-system app. The app list is
                // reloaded first, then each user app gets an ADB command built from its package
                // name before being deleted and saved.
                if (((int)_category & (int)WipeCategory.Sms) == (int)WipeCategory.Sms)
                {
                    if (succeed)
                    {
                        if (!_cancelRequested)
                        {
                            OnStepChanged(WipeStep.Sms);
                            IAsyncTask task = ((IMobileReadSync)_device.AppManager.Applications).Load(null, null);
                            succeed = task.WaitDone();
                            if (succeed)
                            {
                                List<IDeviceAppItem> applications = new List<IDeviceAppItem>();
                                // System apps are filtered out first so that progress is a share
                                // of user apps only; for example, with 4 user apps the steps
                                // report 25, 50, 75 and 100.
                                for (int i = 0; i < _device.AppManager.Applications.Count; i++)
                                {
                                    if (_device.AppManager.Applications[i].IsSystem)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        applications.Add(_device.AppManager.Applications[i]);
                                    }
                                }
                                string response = string.Empty;
                                for (int i = 0; i < applications.Count; i++)
                                {
                                    // Failures are caught per app so one package cannot stop the
                                    // rest. An exception from ExecuteAdbCommand, such as the
                                    // offline or auth one, skips Delete, Save and the progress
                                    // report for that app, but a false return does not.
                                    try
                                    {
                                        AdbExecutor.ExecuteAdbCommand(this, applications[i].PackageName, _device.DeviceInfo.PhysicalSerial, out response);
                                        applications[i].Delete();
                                        applications[i].Save(null, null).WaitDone();
                                        OnProgress((i + 1) * 100 / applications.Count);
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                        }
                        OnProgress(100);
                    }
                }
                #endregion
                #region 清除音频
                // Music is cleared first and video only if that worked, with 50 reported between
                // them.
                if (((int)_category & (int)WipeCategory.Music) == (int)WipeCategory.Music)
                {
                    if (succeed)
                    {
                        if (!_cancelRequested)
                        {
                            OnStepChanged(WipeStep.Music);
                            IAsyncTask musicTask = ((AndroidMusicSync)_device.MusicManager).ClearAll(null, null);
                            succeed = musicTask.WaitDone();
                            if (succeed)
                            {
                                OnProgress(50);
                                IAsyncTask videoTask = ((VideoManager)_device.VideoManager).ClearAll(null, null);
                                succeed = videoTask.WaitDone();
                            }
                        }
                        OnProgress(100);
                    }
                }
                #endregion
                #region 清除图片
                if (((int)_category & (int)WipeCategory.Image) == (int)WipeCategory.Image)
                {
                    if (succeed)
                    {
                        if (!_cancelRequested)
                        {
                            this.OnStepChanged(WipeStep.Image);
                            IAsyncTask task = ((PhotoSyncManager)_device.PhotoManager).ClearAll(null, null);
                            succeed = task.WaitDone();
                        }
                        OnProgress(100);
                    }
                }
                #endregion
                #region 清除数据
                // Under the Other flag the step waits on device-reported packets. After a storage
                // load, a packet handler sets flags when completion, reboot or error text arrives,
                // and two polling loops run until those flags, an offline device, a failure or a
                // cancel end them.
                if (((int)_category & (int)WipeCategory.Other) == (int)WipeCategory.Other)
                {
                    if (succeed)
                    {
                        if (!_cancelRequested)
                        {
                            OnStepChanged(WipeStep.Exercise);
                            if (succeed)
                            {
                                int onlineCheckCount = 0;
                                int percentCurrent = 1;
                                float percentStep5 = 5.0f;

                                IAsyncTask task = _device.StorageInfos.LoadAsync(null, null);
                                succeed = task.WaitDone();
                                bool completionReceived = false, rebootReceived = false, errorReceived = false;

                                bool cancelled = false;
                                int errorCount = 0;
                                IAsyncTask asyncTask = null;

                                // The handler writes the captured locals, which the loops below
                                // read between sleeps, so a packet is noticed within one sleep
                                // interval.
                                string handlerKey = StringTable.GetString(1);
                                _device.Session.PacketDispatcher.AddHandler(handlerKey,
                                    delegate(object sender, XmlElement xmlElement)
                                        {
                                            if (xmlElement.InnerText.Contains(StringTable.GetString(464)))
                                            {
                                                completionReceived = true;
                                            }
                                            else if (xmlElement.InnerText.Contains(StringTable.GetString(487)))
                                            {
                                                rebootReceived = true;
                                            }
                                            else if (xmlElement.InnerText.Contains(StringTable.GetString(508)))
                                            {
                                                errorReceived = true;
                                            }

                                        });

                                // Phase one sleeps 1 s per round. Because percentCurrent starts at
                                // 1, onlineCheckCount rises every 10 rounds and reports 1 to 4 at
                                // about 9, 19, 29 and 39 seconds; after that the bar stops moving.
                                while (succeed && !completionReceived && _device.Connection.IsOnline && !errorReceived)
                                {
                                    if (_cancelRequested)
                                    {
                                        // On cancel a background storage load runs before leaving,
                                        // and setting cancelled keeps phase two from starting.
                                        asyncTask = _device.StorageInfos.LoadBackgroundAsync(null, null);
                                        succeed = asyncTask.WaitDone();
                                        cancelled = true;
                                        break;
                                    }
                                    if (completionReceived)
                                        break;
                                    Thread.Sleep(1000);
                                    percentCurrent++;
                                    if (percentCurrent % 10 == 0)
                                    {
                                        onlineCheckCount++;
                                        if (onlineCheckCount < percentStep5)
                                        {
                                            OnProgress(onlineCheckCount);
                                        }
                                    }
                                }

                                // Whatever phase one reached, the bar is set to 5 before phase
                                // two.
                                OnProgress((int)percentStep5);

                                #region === 计算本步骤擦除进请进度 ===

                                // Phase two polls storage every 5 s until a reboot or error
                                // packet, a cancel, going offline, a failure, or five rounds in a
                                // row where the load leaves SyncState Clean or throws. Any other
                                // state resets the count.
                                while (succeed && errorCount < 5 && _device.Connection.IsOnline && !rebootReceived && !cancelled && !errorReceived)
                                {
                                    try
                                    {
                                        if (_cancelRequested)
                                        {
                                            asyncTask = _device.StorageInfos.LoadBackgroundAsync(null, null);
                                            succeed = asyncTask.WaitDone();
                                            cancelled = true;
                                            break;
                                        }
                                        else
                                        {
                                            task = _device.StorageInfos.Load(null, null);
                                            task.WaitDone();
                                            errorCount = (_device.StorageInfos.SyncState != SyncState.Clean) ? 0 : errorCount + 1;
                                            // Load's reply has already set the values read below.
                                            long total = (_device.StorageInfos.ExternalCard.Total + _device.StorageInfos.Card.Total + _device.StorageInfos.Memory.Total);
                                            long availableSpace = (_device.StorageInfos.ExternalCard.Available + _device.StorageInfos.Card.Available + _device.StorageInfos.Memory.Available);
                                            // The used share of all three storage areas is rounded
                                            // up and scaled into the 95 points above the first 5.
                                            // For example, a total of 100 with 40 available gives
                                            // 60% used, and 60 × 0.95 = 57, reported as 62.
                                            int percent = (int)((Math.Ceiling((double)(((float)(total - availableSpace) * 100f) / ((float)total))) * ((100 - percentStep5) / 100f)));
                                            OnProgress(percent + (int)percentStep5);
                                        }
                                    }
                                    catch
                                    {
                                        errorCount++;
                                    }
                                    finally
                                    {
                                        // The sleep sits in finally so every round waits,
                                        // including the one that breaks out on cancel.
                                        Thread.Sleep(5000);
                                    }
                                }

                                #endregion

                                // An error packet makes this step count as successful, so later
                                // steps still run.
                                succeed = errorReceived ? true : succeed;
                            }
                        }
                        OnProgress(100);
                    }
                }
                #endregion
                #region 恢复数据
                // Under the Program flag, messages, contacts, calls and calendar are cleared at
                // 20-point intervals, three ADB commands run with their failures only traced, and
                // then the device is factory reset. Any other exception in this sequence marks the
                // wipe failed.
                if (((int)_category & (int)WipeCategory.Program) == (int)WipeCategory.Program)
                {
                    if (succeed)
                    {
                        if (!_cancelRequested)
                        {
                            try
                            {
                                #region 清除通讯数据库数据
                                OnStepChanged(WipeStep.Recover);
                                ((SmsManager)_device.SmsManager).ClearAll(null, null).WaitDone();
                                OnProgress(20);
                                _device.ContactManager.ClearAll(null, null).WaitDone();
                                OnProgress(40);
                                ((CallManagerAdapter)_device.CallManager).ClearAll(null, null).WaitDone();
                                OnProgress(60);
                                ((AndroidCalendarSync)_device.CalendarManager).ClearAll(null, null).WaitDone();
                                OnProgress(80);
                                #endregion

                                #region 清空裸机备份
                                // This inner catch keeps ADB failures, including the auth, offline
                                // and not-found exceptions, from stopping the reset that follows.
                                try
                                {
                                    String output = String.Empty;
                                    AdbExecutor.ExecuteAdbCommand(this, StringTable.GetString(58), _device.DeviceInfo.PhysicalSerial, out output);
                                    AdbExecutor.ExecuteAdbCommand(this, StringTable.GetString(121), _device.DeviceInfo.PhysicalSerial, out output);
                                    AdbExecutor.ExecuteAdbCommand(this, StringTable.GetString(182), _device.DeviceInfo.PhysicalSerial, out output);
                                }
                                catch (Exception e)
                                {
                                    Trace.WriteLine(StringTable.GetString(243));
                                    Trace.WriteLine(e);
                                }

                                #endregion

                                #region 恢复出厂设置
                                // The reset's own result decides succeed for this step; the clear
                                // calls above are waited on, but their results are not used.
                                IAsyncTask resetTask = _device.ResetFactory(null, null);
                                succeed = resetTask.WaitDone();
                                #endregion
                            }
                            catch (Exception e)
                            {
                                Trace.WriteLine(StringTable.GetString(280));
                                Trace.WriteLine(e);
                                succeed = false;
                            }

                        }
                        // 99 is reported whenever this step was entered with succeed true, even
                        // after a cancel.
                        OnProgress(99);
                    }
                }
                #endregion
                #region 恢复出厂设置
                // When both Program and RestoreFactory are set and the first reset succeeds,
                // ResetFactory is called a second time here.
                if (((int)_category & (int)WipeCategory.RestoreFactory) == (int)WipeCategory.RestoreFactory)
                {
                    if (succeed)
                    {
                        // This block does not check _cancelRequested, so the reset still runs
                        // after a cancel as long as succeed is true.
                        IAsyncTask resetTask = _device.ResetFactory(null, null);
                        succeed = resetTask.WaitDone();
                    }
                }
                #endregion
                return succeed;
            }
            /// <summary>
            /// The previous step starts as the default WipeStep, and _lastStep only advances when a
            /// handler is attached, so with no handler it never changes.
            /// </summary>
            void OnStepChanged(WipeStep step)
            {
                if (this._stepChanged != null)
                {
                    WipeStepChangedEventArgs e = new WipeStepChangedEventArgs(this._lastStep, step);
                    this._stepChanged(this, e);
                    this._lastStep = step;
                }

            }
            /// <summary>
            /// Runs the whole wipe and passes its result to DoComplete; if WorkTask throws, false
            /// is returned without DoComplete being called.
            /// </summary>
            protected override bool OnWork(object workUserState)
            {
                try
                {
                    bool succeed = WorkTask();
                    this.DoComplete(succeed);
                    return succeed;
                }
                catch
                {
                    return false;
                }
            }
        }
        #endregion
    }
}
