using System.Diagnostics.CodeAnalysis;

namespace ZALRELIN.Device
{
    #region IDeviceAppItemHelper

    /// <summary>
    /// Helper methods for <see cref="IDeviceAppItem"/>.
    /// </summary>
    public static class IDeviceAppItemHelper
    {
        #region IAppItemList

        /// <summary>
        /// Install the application and add a object for this app.
        /// </summary>
        /// <param name="sourcePath">The source application path.</param>
        /// <param name="destFileName">The dest file name.</param>
        /// <param name="appInstallMedia">App install media.</param>
        /// <param name="overwrite">Whether overwrite the app or not.</param>
        /// <param name="completed">The completed callback handler.</param>
        /// <param name="userState">The user state.</param>
        /// <param name="task">The async task object.</param>
        /// <returns>The added app item.</returns>
        /// <seealso cref="IAppItemList.Add(string)"/>
        /// <seealso cref="IDeviceAppItem.Put"/>
        public static IDeviceAppItem Install(this IAppItemList This, string sourcePath, string destFileName, AppInstallMedia appInstallMedia, bool overwrite, SyncCompletedHandler completed, object userState, out IAsyncTask task)
        {
            // The app item's name comes from the source file's name, and destFileName is not used.
            var source = new FileSource(sourcePath);
            var options = AppInstallOptions.None;
            if (overwrite)
                options |= AppInstallOptions.Overwrite;
            // The item is added to the list before the transfer starts, so it is returned even if
            // the task later fails.
            var item = This.Add(source.Name);
            // The task is handed back through the out parameter. Completion has to be watched
            // there, not through the returned item.
            task = item.Put(source, appInstallMedia, options, completed, userState);
            return item;
        }

        #endregion // IAppItemList

        #region IDeviceAppItem

        /// <summary>
        /// Write the application to device.
        /// </summary>
        /// <param name="sourcePath">The source application path.</param>
        /// <param name="destFileName">The dest file name.</param>
        /// <param name="appInstallMedia">The app install media.</param>
        /// <param name="overwrite">Is overwrite or not.</param>
        /// <param name="completed">The completed callback handler.</param>
        /// <param name="userState">The user state.</param>
        /// <returns>The async task object.</returns>
        /// <remarks>Only write, should not call Add() to append this app.</remarks>
        /// <remarks>When device is connected, app manager should be updatable to Install.</remarks>
        /// <seealso cref="IDeviceAppItem.Put"/>
        public static IAsyncTask Write(this IDeviceAppItem This, string sourcePath, string destFileName, AppInstallMedia appInstallMedia, bool overwrite, SyncCompletedHandler completed, object userState)
        {
            // Overwrite is the only option this helper can set.
            var options = AppInstallOptions.None;
            if (overwrite)
                options |= AppInstallOptions.Overwrite;
            // This writes into the existing item without adding it to a list, and destFileName is
            // not used.
            return This.Put(new FileSource(sourcePath), appInstallMedia, options, completed, userState);
        }

        #endregion // IDeviceAppItem
    }

    #endregion // IDeviceAppItemHelper
}
