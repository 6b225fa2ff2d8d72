
/*
 * Declares a settable store medium, an integer state and a mount path.
 */
namespace  ZALRELIN.Device
{
    public interface IProvisionObject
    {
        StoreMedium StoreMedium { get; set; }
        int State { get; set; }
        string MountPath { get; set; }
    }
}
