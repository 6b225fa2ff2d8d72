using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Non-generic list of favourite folders.
    /// </summary>
    public interface IFavoriteFolders : ICollection, IMobileListSync
    {
        /// <summary>
        /// 添加一个新的记录
        /// </summary>
        /// <param name="defaultFolderId">(请忽略此参数)</param>
        /// <param name="name">收藏夹名称</param>
        /// <returns></returns>
        IFavoriteFolder Add(object defaultFolderId, string name);

        /// <summary>
        /// Like Add, but also sets the subclass.
        /// </summary>
        IFavoriteFolder Add(object defaultFolderId, FavoriteSubClass subClass, string name);

        /// <summary>
        /// 查找指定的记录
        /// </summary>
        /// <param name="id">记录的唯一标识</param>
        /// <returns></returns>
        IFavoriteFolder Find(object id);

        /// <summary>
        /// 判断所指定的对象是否包含在多媒体媒体列表中
        /// </summary>
        /// <param name="value">对象值</param>
        /// <returns></returns>
        bool Contains(IFavoriteFolder value);

        /// <summary>
        /// 清空媒体列表
        /// </summary>
        void Clear();

        /// <summary>
        /// 从媒体列表中移除指定的媒体文件。
        /// </summary>
        /// <param name="value">一个多媒体媒体实例文件</param>
        /// <returns>
        /// 若在列表中找到指定的value参数，则为true；否则为false。
        /// </returns>
        bool Remove(IFavoriteFolder value);

        /// <summary>
        /// 移除指定索引处的多媒体媒体文件
        /// </summary>
        /// <param name="index"> 要移除的多媒体文件的索引位置</param>
        void RemoveAt(int index);

        /// <summary>
        /// 返回指定索引处的记录
        /// </summary>
        IFavoriteFolder this[int index] { get; }
    }
}
