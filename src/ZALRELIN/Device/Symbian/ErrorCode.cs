/*
 * Error codes built as consecutive offsets from BaseCode. Static initializers run top to bottom,
 * so BaseCode must stay first.
 */
namespace ZALRELIN.Device.Symbian
{
    public class ErrorCode
    {
        public ErrorCode()
        { }

        public static int BaseCode = unchecked((int)0x80180000);
        public static int Get_Info_From_Device_Failed = BaseCode + 1;
        public static int Set_Info_To_Device_Failed = BaseCode + 2;
        public static int Connect_Device_Failed = BaseCode + 3;
    }
}
