/*
 * Refresh has an empty body, and GetMedia returns null on every call.
 */
using ZALRELIN.Device;

namespace App.Media
{
     internal class MediaProvider
     {
          public void Refresh()
          {
          }

          public IMedia GetMedia()
          {
               return null;
          }
     }
}
