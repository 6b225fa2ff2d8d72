using Syromex.COM;

namespace Syromex.Multimedia
{
    /// <summary>
    /// The Dispose(bool) base of the wrappers: Syromex.COM's DisposableComObject under the name they
    /// use.
    /// </summary>
    public class DisposableObject : DisposableComObject
    {
    }
}
