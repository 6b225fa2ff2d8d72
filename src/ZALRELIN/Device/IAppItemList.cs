using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 提供对应用集合的抽象。
    /// </summary>
    public interface IAppItemList : System.Collections.ICollection, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync
    {
        /// <summary>
        /// 装载应用程序。
        /// </summary>
        /// <param name="completed">在完成应用程序加载后触发的回调方法。可选参数。</param>
        /// <param name="userState"></param>
        /// <returns></returns>
        IAsyncTask Load(AppsLoadFlags methods, SyncCompletedHandler completed, object userState);
        /// <summary>
        /// 添加文件路径到应用集合。
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        IDeviceAppItem Add(string fileName);
        /// <summary>
        /// 获取指定的文件数据是否已经安装。
        /// </summary>
        /// <returns></returns>
        bool IsInstalled(IStreamSource source);
        /// <summary>
        /// 读取指定包名或文件路径的应用程序。
        /// </summary>
        /// <param name="packageName">指定包名。</param>
        /// <returns>一个 IDeviceAppItem 对象。</returns>
        IDeviceAppItem Find(string packageName);
        /// <summary>
        /// 清除集合。
        /// </summary>
        void Clear();
        /// <summary>
        /// 移除指定值。
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        bool Remove(IDeviceAppItem value);
        /// <summary>
        /// 在集合的指定索引位置移除一个应用程序。
        /// </summary>
        /// <param name="index"></param>
        void RemoveAt(int index);
        /// <summary>
        /// 获取指定索引位置的应用程序。
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        IDeviceAppItem this[int index] { get; }
    }
}
