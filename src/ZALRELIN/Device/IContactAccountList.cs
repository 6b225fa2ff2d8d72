/*
 * Declares the contact account collection, which is loaded through read sync. It supports lookup
 * by account name, adding an account with or without a name, and removal by index.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IContactAccountList : ICollection<IContactAccount>, IMobileReadSync
    {
        /// <summary>
        /// 获取电话本账户。
        /// </summary>
        /// <param name="accountName"></param>
        /// <returns></returns>
        IContactAccount Find(string accountName);

        /// <summary>
        /// 添加电话本账户。
        /// </summary>
        IContactAccount Add();
        IContactAccount Add(string name);

        void RemoveAt(int index);

        IContactAccount this[int index] { get; }
    }
}
