namespace ZALRELIN.Serialization
{
    /// <summary>
    /// 表示需要读取序列化操作完成之后的回调信息
    /// </summary>
    public interface ISerializationCallback
    {
        /// <summary>
        /// 序列化回调方法
        /// </summary>
        void OnSerialization(object sender);
    }
}
