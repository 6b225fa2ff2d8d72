/*
 * Copies calendar events from a source device to a destination device as one step of a larger
 * transfer, reporting through the base item's step state and progress. PrepareTransfer runs the
 * destination's save check. Transfer then loads the source calendars if needed, prepares the
 * destination (Clear when the root task asks for a clean transfer, otherwise Add) and hands over
 * to TransferCalendars. That method groups source events by calendar title, matches or creates
 * destination calendars by title, and copies each event. Depending on what the destination
 * supports, it saves per item, in committed transaction batches, or in one list save at the end.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using ZALRELIN.Device;
using DORLAVIO.Localization;
using MobileTrans.UI;

namespace MobileTrans
{
    [DesignerCategory("Code")]
    class TransferCalendarListItem : TransferListItem
    {
        /// <summary>
        /// Only sets the content type; the devices and root task go to the base class.
        /// </summary>
        public TransferCalendarListItem(int initialID, IMobileDevice sourceDevice, IMobileDevice destDevice, IRootTransferTask rootTask)
            : base(initialID, sourceDevice, destDevice, rootTask)
        {
            listType = TransferContent.kTransfercontent_Calendar;
        }

        /// <summary>
        /// TotalCount drives progress. A source without a calendar manager counts as zero.
        /// </summary>
        protected override void Init()
        {
			GroupName = ML.GetText("INF_BACKUP_CALENDAR", "Calendar");
            TotalCount = sourceDevice.CalendarManager == null ? 0 : sourceDevice.CalendarManager.Events.Count;
        }

        /// <summary>
        /// The check only runs when the destination calendar manager implements the prepare-save
        /// interface. It blocks until done, with step changes sent to the base handler, and the
        /// base preparation always runs afterwards.
        /// </summary>
        public override void PrepareTransfer()
        {
            StepState = StepStates.Loading;

            IMobilePrepareSaveSync msync = destDevice.CalendarManager as IMobilePrepareSaveSync;
            if (msync != null)
            {
                PurposeOfPrepareSave purpose = PurposeOfPrepareSave.Add;
                // A clean transfer checks for clearing the destination rather than adding to it.
                if (rootTask.CleanBeforeTransfer)
                {
                    purpose = PurposeOfPrepareSave.Clear;
                }
                curTask = msync.CheckSave(purpose, null, null);
                if (curTask != null)
                {
                    curTask.StepChanged += new IAsyncTaskStepEventHandler(OnCheckSaveStepChanged);
                    curTask.WaitDone();
                    curTask = null;
                }
            }
            base.PrepareTransfer();
        }

        /// <summary>
        /// Returns false early if the root task is canceled after loading or after preparing. No
        /// Failed state is set in those cases.
        /// </summary>
        public override bool Transfer()
        {

            StepState = StepStates.Loading;
            // Loads only when the source is not already fully loaded. A null source manager skips
            // loading, and TransferCalendars then finishes with true.
            if (sourceDevice.CalendarManager != null && sourceDevice.CalendarManager.SyncState != SyncState.FullLoaded)
            {
                PhoneTransferTrace.Log("[PT] LoadData.CalendarManager.Load");
                curTask = sourceDevice.CalendarManager.Load(null, null);
                curTask.WaitDone();
                curTask = null;
            }
            if (rootTask.IsCanceled)
            {
                return false;
            }
            IMobilePrepareSaveSync msync = destDevice.CalendarManager as IMobilePrepareSaveSync;
            if (msync != null)
            {
                PurposeOfPrepareSave purpose;
                if (rootTask.CleanBeforeTransfer)
                {
                    purpose = PurposeOfPrepareSave.Clear;
                }
                else
                {
                    purpose = PurposeOfPrepareSave.Add;
                }
                // Uses the same purpose rule as PrepareTransfer, so the check and the actual
                // preparation agree.
                curTask = msync.PrepareSave(purpose, null, null);
                if (curTask != null)
                {
                    curTask.WaitDone();
                }
                curTask = null;
            }

            StepState = StepStates.Loaded;


            if (rootTask.IsCanceled)
            {
                return false;
            }
            return TransferCalendars();
        }

        /// <summary>
        /// Returns true when there is nothing to copy or when copying completed. Returns false on
        /// cancellation, on either device going offline, or on a failed list save or final commit.
        /// </summary>
        private bool TransferCalendars()
        {
            StepState = StepStates.Start;
            bool success = true;
            if (sourceDevice.CalendarManager == null)
            {
                StepState = StepStates.Finish;
                return true;
            }

			MobileSyncMethods supportSyncMethods = destDevice.CalendarManager.SupportSyncMethods;

			// A transaction is used only if the flag is set and the manager also implements the
			// transaction interface.
			bool supportTransaction = (supportSyncMethods & MobileSyncMethods.Transaction) == MobileSyncMethods.Transaction;
			IMobileTransaction transaction = destDevice.CalendarManager as IMobileTransaction;
			supportTransaction = supportTransaction && transaction != null;

			bool supportSingleSave = (supportSyncMethods & MobileSyncMethods.ItemSave) == MobileSyncMethods.ItemSave;

			int commitBatchCount = 0;
			// 100 applies only without a transaction. With one, the destination's BatchCount
			// replaces it, and a value of 0 or less means no mid-run commits, so everything is
			// committed in the finally block.
			int batchCount = 100;
			bool transactionSuccess = false;
			if (supportTransaction)
			{
				batchCount = transaction.BatchCount;
				// transactionSuccess records whether a transaction is actually open. The save and
				// commit logic below keys on it, not on supportTransaction.
				transactionSuccess = transaction.BeginTransaction();
			}

			try
			{
				Dictionary<ICalendar, List<ICalendarEvent>> eventsByCalendar = new Dictionary<ICalendar, List<ICalendarEvent>>();
				// Source calendars are keyed by title, and the first calendar with a given title
				// wins. Events of a later calendar with the same title land in the first one's
				// list.
				Dictionary<string, ICalendar> titlesMap = new Dictionary<string, ICalendar>();
				foreach (ICalendar calendar in sourceDevice.CalendarManager.Calendars)
				{
					if (!titlesMap.ContainsKey(calendar.Title))
					{
						titlesMap.Add(calendar.Title, calendar);
						eventsByCalendar.Add(calendar, new List<ICalendarEvent>());
					}
				}
				foreach (ICalendarEvent calendarEvent in sourceDevice.CalendarManager.Events)
				{
					// Checked before each event. An offline return still passes through finally,
					// which commits an open transaction; only cancellation rolls it back.
					if (rootTask.IsCanceled || !destDevice.Connection.IsOnline || !sourceDevice.Connection.IsOnline)
					{
						StepState = StepStates.Failed;
						return false;
					}
					DateTime start = calendarEvent.StartTime;
					DateTime end = calendarEvent.EndTime;
					// Skips events whose start is more than one second after their end, e.g. start
					// 10:00:02 with end 10:00:00. These still count in TotalCount.
					if (start > end.AddSeconds(1))
					{
						continue;
					}
					string calendarTitle = calendarEvent.CalendarName;
					// An event without a calendar name is mapped to a title through its calendar
					// id.
					if (string.IsNullOrEmpty(calendarTitle))
					{
						calendarTitle = sourceDevice.CalendarManager.Calendars.Find(calendarEvent.CalendarId).Title;
					}
					eventsByCalendar[titlesMap[calendarTitle]].Add(calendarEvent);
				}

				if (success)
				{
					// Destination calendars are also keyed by title, first one wins, so source and
					// destination calendars pair up by title.
					Dictionary<string, ICalendar> targetTitlesMap = new Dictionary<string, ICalendar>();
					foreach (ICalendar calendar in destDevice.CalendarManager.Calendars)
					{
						if (!targetTitlesMap.ContainsKey(calendar.Title))
						{
							targetTitlesMap.Add(calendar.Title, calendar);
						}
					}

					foreach (KeyValuePair<ICalendar, List<ICalendarEvent>> kvp in eventsByCalendar)
					{
						int calendarId = 0;
						ICalendar targetCalendar;
						// An existing destination calendar with the same title is reused. A
						// missing one is created only when it will receive events; otherwise
						// calendarId stays 0 and the event loop below runs zero times.
						if (targetTitlesMap.TryGetValue(kvp.Key.Title, out targetCalendar))
						{
							calendarId = targetCalendar.Id;
						}
						else if (kvp.Value.Count > 0)
						{
							ICalendar newCalendar = destDevice.CalendarManager.Calendars.Add();
							IMobileAssignable assignable = newCalendar as IMobileAssignable;
							if (assignable != null)
							{
								// Assign copies the whole calendar where supported. Otherwise only
								// the title and account fields are copied.
								assignable.Assign(kvp.Key);
							}
							else
							{
								newCalendar.Title = kvp.Key.Title;
								newCalendar.AccountName = kvp.Key.AccountName;
								newCalendar.AccountType = kvp.Key.AccountType;
							}

							if (supportSingleSave)
							{
								IAsyncTask task = newCalendar.Save();
								// Inside an open transaction the save is not waited on, leaving it
								// to the commit. Otherwise it is awaited before the Id is read.
								if (!transactionSuccess && task != null)
								{
									task.WaitDone();
								}
							}
							calendarId = newCalendar.Id;
						}

						foreach (ICalendarEvent calendarEvent in kvp.Value)
						{
							if (rootTask.IsCanceled || !destDevice.Connection.IsOnline || !sourceDevice.Connection.IsOnline)
							{
								StepState = StepStates.Failed;
								success = false;
								return false;
							}
							ICalendarEvent newEvent = destDevice.CalendarManager.Events.Add();
							IMobileAssignable assignable = newEvent as IMobileAssignable;
							if (assignable != null)
							{
								assignable.Assign(calendarEvent);
							}
							else
							{
								newEvent.Title = calendarEvent.Title;
								newEvent.Description = calendarEvent.Description;
								newEvent.Place = calendarEvent.Place;
								newEvent.StartTime = calendarEvent.StartTime;
								newEvent.EndTime = calendarEvent.EndTime;
								newEvent.AllDay = calendarEvent.AllDay;
								newEvent.Duration = calendarEvent.Duration;
								newEvent.Repeat = calendarEvent.Repeat;
								newEvent.Interval = calendarEvent.Interval;
								newEvent.RepeatUntilTime = calendarEvent.RepeatUntilTime;
								newEvent.Notes = calendarEvent.Notes;
								newEvent.Status = calendarEvent.Status;
								newEvent.HasAlarm = calendarEvent.HasAlarm;
								newEvent.Visibility = calendarEvent.Visibility;
								newEvent.IsTransparency = calendarEvent.IsTransparency;
								newEvent.CalendarName = calendarEvent.CalendarName;
								newEvent.AccountName = calendarEvent.AccountName;
								newEvent.AccountType = calendarEvent.AccountType;
								// Reminders are copied by minutes only, attendees by name and
								// email only.
								if (calendarEvent.Reminders != null)
								{
									foreach (ICalendarReminderItem reminder in calendarEvent.Reminders)
									{
										newEvent.Reminders.Add(reminder.Minutes);
									}
								}
								if (calendarEvent.Attendees != null)
								{
									foreach (ICalendarAttendeeItem attendee in calendarEvent.Attendees)
									{
										newEvent.Attendees.Add(attendee.Name, attendee.Email);
									}
								}
							}
							// Set after copying, so the destination calendar's id replaces
							// whatever calendar id the copied data carried.
							newEvent.CalendarId = calendarId;

							if (supportSingleSave)
							{
								// OnItemComplete advances progress per saved event.
								curTask = newEvent.Save(new SyncItemCompletedHandler(OnItemComplete));
								if (!transactionSuccess && curTask != null)
								{
									curTask.WaitDone();
									curTask = null;
								}
							}

							if (transactionSuccess)
							{
								commitBatchCount++;
							}
							// Commits and reopens every batchCount events. For example, with
							// BatchCount 50 and 120 events, commits happen after 50 and 100, and
							// the last 20 are committed in finally. If reopening fails, the
							// remaining saves are awaited one by one and finally does not commit
							// them.
							if (transactionSuccess && batchCount > 0 && commitBatchCount >= batchCount)
							{
								curTask = transaction.Commit();
								curTask.WaitDone();
								curTask = null;
								commitBatchCount = 0;
								transactionSuccess = transaction.BeginTransaction();
							}
						}
					}

					// Used only when the destination offers neither transactions nor item saves.
					// Calendars are saved first, then all events in one list save whose result
					// decides Finish or Failed.
					if (!supportTransaction && ((supportSyncMethods & MobileSyncMethods.ItemSave) != MobileSyncMethods.ItemSave))
					{
						curTask = destDevice.CalendarManager.Calendars.Save();
						if (curTask != null)
						{
							curTask.WaitDone();
							curTask = null;
						}
						curTask = destDevice.CalendarManager.Events.Save(new SyncCompletedHandler(OnBatchSaveComplete), new SyncItemCompletedHandler(OnItemComplete));
						if (curTask != null)
						{
							if (curTask.WaitDone())
							{
								StepState = StepStates.Finish;
								success = true;
							}
							else
							{
								StepState = StepStates.Failed;
								success = false;
							}
						}
					}
				}
			}
			finally
			{
				// Runs on every exit, including the early returns. Cancellation rolls back;
				// otherwise the final commit's result sets the state and return value, and
				// OnCommitCompleted is also invoked.
				if (transactionSuccess)
				{
					if (rootTask.IsCanceled)
					{
						transaction.Rollback();
					}
					else
					{
						curTask = transaction.Commit(new SyncCompletedHandler(OnCommitCompleted));
						if (curTask != null)
						{
							if (curTask.WaitDone())
							{
								StepState = StepStates.Finish;
								success = true;
							}
							else
							{
								StepState = StepStates.Failed;
								success = false;
							}
						}
					}
				}
			}
            return success;
        }

        /// <summary>
        /// A successful list save fills the remaining progress gap, e.g. TotalCount 40 and
        /// CurrentIndex 25 advance by 15.
        /// </summary>
        private void OnBatchSaveComplete(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success && CurrentIndex < TotalCount)
            {
                ShowProgressStep(TotalCount - CurrentIndex, true);
            }
        }

        /// <summary>
        /// Advances one step only on success, but raises save progress for every item, failed or
        /// not.
        /// </summary>
        private void OnItemComplete(object sender, SyncItemCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                ShowProgressStep(1, true);
            }
            base.OnSaveProgress(this, new System.ComponentModel.ProgressChangedEventArgs(CurrentIndex, this));
        }

        /// <summary>
        /// A failed commit discards the pending changes on both destination calendars and events.
        /// </summary>
        private void OnCommitCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                StepState = StepStates.Finish;
            }
            else
            {
                StepState = StepStates.Failed;
                destDevice.CalendarManager.Calendars.RejectChanges();
				destDevice.CalendarManager.Events.RejectChanges();
            }
        }
    }
}
