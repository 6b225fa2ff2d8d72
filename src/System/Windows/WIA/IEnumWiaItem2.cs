using System;
using System.Runtime.InteropServices;

namespace System.Windows.WIA
{
    /// <summary>
    /// 枚举IWiaItem2对象。
    /// </summary>
    [Guid("59970AF4-CD0D-44d9-AB24-52295630E582"),
    InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumWiaItem2
    {
        /// <summary>
        /// 返回按指定数目的要枚举的下一个元素。
        /// </summary>
        /// <param name="celt">要返回的 IWiaItem 指针的数目。</param>
        /// <param name="ppIWiaItem">返回 IWiaItem 指针的指针。</param>
        /// <param name="pceltFetched">返回的指针的个数。</param>
        void Next(int celt, out IWiaItem2 ppIWiaItem, out int pceltFetched);

        /// <summary>
        /// 在枚举前跳过指定元素的数目。
        /// </summary>
        /// <param name="celt">要跳过的元素的数目。</param>
        void Skip(int celt);

        /// <summary>
        /// 将来自枚举的枚举进度重新设置为枚举顺序的开始处。
        /// </summary>
        [PreserveSig]
        void Reset();

        /// <summary>
        /// 创建一个目前的枚举对象拷贝。
        /// </summary>
        /// <returns>新枚举对象的 IEnumWiaItem 接口指针。</returns>
        IEnumWiaItem2 Clone();

        /// <summary>
        /// 返回包含枚举的元素数目的值。
        /// </summary>
        /// <returns>用于返回 IWiaItem 类型的项数目的指针。</returns>
        int GetCount();
    }
}
