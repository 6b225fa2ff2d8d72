/*
 * Copies a pushed notification body's fields into read-only properties for AppMessageNotifyEvent
 * subscribers.
 */
using System;
using App.Sms;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace ZALRELIN.Device.Android
{
    public class AppMessageNotifyEventArgs : EventArgs
    {
        /// <summary>
        /// Requires that body and body.item are non-null; the manager raises the event only after
        /// checking both.
        /// </summary>
        public AppMessageNotifyEventArgs(AppMessageNotifyBody body)
        {
            this.TickerText = body.item.tickerText;
            this.Title = body.item.title;
            this.Text = body.item.text;
            this.PackageName = body.item.packagename;
            // The device sends the time in Unix milliseconds; it is converted here to a DateTime.
            this.Time = DataConverter.FromUnixMilliseconds(body.item.time);
            this.SummaryText = body.item.summarytext;
            // Takes the body's textlines value as it is.
            this.MultiText = body.item.textlines;
        }

        public string TickerText { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public string PackageName { get; private set; }
        public DateTime Time { get; private set; }
        public string SummaryText { get; private set; }
        public string MultiText { get; private set; }
    }
}
