using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Items can be removed by index, by value or by id.
    /// </summary>
    public interface IFavoriteItems : ICollection
    {
        /// <summary>
        /// Adds a link from the given folder to the given photo.
        /// </summary>
        IFavoriteItem Add(object folderId, object photoId);

        /// <summary>
        /// Finds an item by its id.
        /// </summary>
        IFavoriteItem FindById(object id);

        /// <summary>
        /// 判断所指定的对象是否包含在多媒体媒体列表中
        /// </summary>
        /// <param name="value">对象值</param>
        /// <returns></returns>
        bool Contains(IFavoriteItem value);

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
        bool Remove(IFavoriteItem value);

        /// <summary>
        /// 移除指定索引处的多媒体媒体文件
        /// </summary>
        /// <param name="index"> 要移除的多媒体文件的索引位置</param>
        void RemoveAt(int index);

        /// <summary>
        /// 移除指定Id处的多媒体媒体文件
        /// </summary>
        /// <param name="id">多媒体文件Id</param>
        /// <returns>返回是否操作成功，当媒体文件不存在时返回false</returns>
        bool RemoveById(object id);

        /// <summary>
        /// 返回指定索引处的记录
        /// </summary>
        IFavoriteItem this[int index] { get; }
    }
}
