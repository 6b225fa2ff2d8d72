namespace Syromex.iTunes
{
    /// <summary>
    /// The kind of a write that WriteEventArgs reports. Nothing sets one yet.
    /// </summary>
    public enum WriteActionKind
    {
    }
}
