namespace ZALRELIN.Common
{
    /// <summary>
    /// Percent-encoding of URL text, handed to CocoaBag at start.
    /// </summary>
    public interface IURLCoder
    {
        string AddingPercentEncoding(string txt);

        string RemovingPercentEncoding(string txt);
    }
}
