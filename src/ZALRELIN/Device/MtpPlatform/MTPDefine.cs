/*
 * Declares an empty class that has only a parameterless constructor and no other members.
 */
namespace ZALRELIN.Device.MtpPlatform
{
    public class MtpDefine 
    {
    
      public MtpDefine()
        {
        }
    }


}
