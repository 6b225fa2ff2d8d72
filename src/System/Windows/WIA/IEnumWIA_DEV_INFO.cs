using System;
using System.Runtime.InteropServices;

namespace System.Windows.WIA
{
    /// <summary>
    /// 枚举 WIA_DEV_INFO 对象。
    /// </summary>
    [ComImport, Guid("5e38b83c-8cf1-11d1-bf92-0060081ed811"),
    InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumWIA_DEV_INFO
    {
        /// <summary>
        /// 返回枚举进度中指定数目下一个 WIA 设备信息原素的连接指针。
        /// </summary>
        /// <param name="celt">返回 WIA 设备信息原素的计数。 </param>
        /// <param name="rgelt">存放 WIA 设备信息原素的指针，可用于返回指向 IWiaPropertyStorage 接口的线程编组指针。 
        /// 在对 IEnumWIA_DEV_INFO::Next 的每次调用之后，调用方必须释放该引用。</param>
        /// <param name="celtFetched">已经成功返回的 WIA 设备信息元素的数目。为可选。</param>
        void Next([In] int celt, out IWiaPropertyStorage rgelt, out int celtFetched);

        /// <summary>
        /// 枚举进度中跳过指定数目的 WIA 设备信息原素。
        /// </summary>
        /// <param name="celt">从当前枚举进度中跳过的WIA设备信息元素的数目。</param>
        void Skip([In] int celt);

        /// <summary>
        /// 将枚举进度重置到枚举队列的起始处。
        /// </summary>
        void Reset();

        /// <summary>
        /// 创建另一个新的 WIA 设备信息原素的序列的枚举拷贝。
        /// </summary>
        /// <returns></returns>
        IEnumWIA_DEV_INFO Clone();

        /// <summary>
        /// 返回一个数，该数反映枚举中 WIA 设备信息的数目。
        /// </summary>
        /// <returns></returns>
        int GetCount();
    }
}
