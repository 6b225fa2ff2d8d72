namespace ZALRELIN.Device
{
    /// <summary>
    /// Later values are implicit: OutAccept 1 through Unsaved 5. Inserting or reordering changes
    /// them.
    /// </summary>
    public enum CallType
    {
        /// <summary>
        /// 指定未知类型。
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// 指定主叫接听。
        /// </summary>
        OutAccept,
        /// <summary>
        /// 指定主叫挂机。
        /// </summary>
        OutMissed,
        /// <summary>
        /// 指定被叫接听。
        /// </summary>
        InAccept,
        /// <summary>
        /// 指定被叫挂机。
        /// </summary>
        InMissed,
        /// <summary>
        /// 指定未知状态的呼叫类型。
        /// </summary>
        Unsaved,
    }
}
