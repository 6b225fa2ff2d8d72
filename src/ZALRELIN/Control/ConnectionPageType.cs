namespace ZALRELIN.Control
{
    public enum ConnectionPageType
    {
        Welcome,
        Info,
        winphone
    }
}
