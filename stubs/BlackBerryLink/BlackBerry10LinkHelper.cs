// Stand-in for BlackBerry Link's helper, which ZALRELIN.Device.BlackBerry's DecryptHelper calls to
// decrypt a BB10 backup: it signs in to BlackBerry ID (a sign-in service) for the backup's key and
// decrypts the backup's parts with it. Neither the service nor BlackBerry Link is on this machine, so
// sign-in is always refused.
namespace ZALRELIN.Device.BlackBerry
{
    public class BlackBerry10LinkHelper
    {
        /// <summary>
        /// The code for a refused account or password (BBDecryptErrorCode.UserNameOrPswError).
        /// </summary>
        private const int AccountRefused = 3;

        /// <summary>
        /// Asks BlackBerry ID for the key of a device's backup. Always refused: the key is left as it
        /// is and the refusal's code is returned.
        /// </summary>
        public int GetCloudKey(string blackBerryId, string password, string devicePin, ref string secretKey)
        {
            return AccountRefused;
        }

        /// <summary>
        /// Decrypts one part of an unpacked backup in place with BlackBerry Link. Nothing is decrypted
        /// here.
        /// </summary>
        public bool DencryptFile(string filePath, string secretKey)
        {
            return false;
        }
    }
}
