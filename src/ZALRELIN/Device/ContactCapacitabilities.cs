using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 联系人操作能力的常量。
    /// </summary>
    [Flags]
    public enum ContactCapacitabilities
    {
        /// <summary>
        /// 支持分组。
        /// </summary>
        Groups = 1 << 0,
        /// <summary>
        /// 支持自定义标志，如支持自定义的电话类型标签。
        /// </summary>
        CustomLabels = 1 << 1,
        /// <summary>
        /// 支持多个机构。
        /// </summary>
        MultiOrganizations = 1 << 2,
        /// <summary>
        /// 支持多个昵称。
        /// </summary>
        MultiNickNames = 1 << 3,
        /// <summary>
        /// 支持多个备注。
        /// </summary>
        MultiNotes = 1 << 4,
        /// <summary>
        /// 支持多个日期。
        /// </summary>
        MultiDates = 1 << 5,
        /// <summary>
        /// 支持即时通讯标签。
        /// </summary>
        IMLabels = 1 << 6,
        /// <summary>
        /// 支持即时通讯描述。
        /// </summary>
        IMProviders = 1 << 7,
        Save = 1 << 8,

        All = Groups | CustomLabels | MultiOrganizations | MultiNickNames | MultiNotes | MultiDates | IMLabels | IMProviders,

        // The Android device (App.Sms) uses these.
        MultiAccount = 1 << 8,
        CanReadNote = 1 << 9,
        CanReadPhoto = 1 << 10,
        CanWriteNote = 1 << 11,
        CanWritePhoto = 1 << 12,
    }
}
