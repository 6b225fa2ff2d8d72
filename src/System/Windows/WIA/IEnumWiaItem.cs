using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace System.Windows.WIA
{
    /// <summary>
    /// 枚举IWiaItem对象。
    /// </summary>
    [Guid("5e8383fc-3391-11d2-9a33-00c04fa36145")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumWiaItem
    {
        /// <summary>
        /// 返回按指定数目的要枚举的下一个元素。
        /// </summary>
        /// <param name="celt">要返回的 IWiaItem 指针的数目。</param>
        /// <param name="ppIWiaItem">返回 IWiaItem 指针的指针。</param>
        /// <param name="pceltFetched">返回的指针的个数。</param>
        void Next(int celt, out IWiaItem ppIWiaItem, out int pceltFetched);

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
        IEnumWiaItem Clone();

        /// <summary>
        /// 返回包含枚举的元素数目的值。
        /// </summary>
        /// <returns>用于返回 IWiaItem 类型的项数目的指针。</returns>
        int GetCount();
    }
}
