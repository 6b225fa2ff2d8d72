/*
 * Error codes for a decrypt step, each pinned to an explicit integer value.
 */
namespace ZALRELIN.Device.BlackBerry
{
    public enum BBDecryptErrorCode
    {
        Unknown = -1,

        SecretKeyError = 333,
        UserNameOrPswError = 3,
        NetWorkError = 1,
        NoEnoughSpace = 35
    }
}
