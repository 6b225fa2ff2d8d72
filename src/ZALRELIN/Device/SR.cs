namespace ZALRELIN.Device
{
    /// <summary>
    /// The task framework's fixed texts.
    /// </summary>
    internal static class SR
    {
        internal const string Operation_Transaction = "Transaction";
        internal const string Exception_InvalidCommitDepth = "The commit level must be below the transaction depth.";
    }
}
