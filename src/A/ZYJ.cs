/*
 * Combines XXJ, YXJ and ZXJ, and adds a Stream-returning member that takes FileOptions.
 */
namespace A
{
    using System.IO;

    public interface ZYJ : XXJ, YXJ, ZXJ
    {
        Stream PB(FileOptions I);
    }
}
