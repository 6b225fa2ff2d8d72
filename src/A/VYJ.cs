/*
 * Adds two Stream-returning members that take FileOptions; the second one also takes a PUK.
 */
namespace A
{
    using System.IO;

    public interface VYJ : XXJ, ZXJ, AYJ
    {
        Stream QB(FileOptions I);
        Stream RB(PUK I, FileOptions Z);
    }
}
