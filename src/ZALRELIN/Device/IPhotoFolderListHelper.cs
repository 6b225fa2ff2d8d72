using System;
using System.Diagnostics.CodeAnalysis;

namespace ZALRELIN.Device
{
   /// <summary>
   /// Helper methtods for <see cref="IPhotoFolderList"/>.
   /// </summary>
   [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object", Justification = "Compare object's value, so object is better.")]
   public static class IPhotoFolderListHelper
   {
      /// <summary>
      /// Get PC library folder object.
      /// </summary>
      /// <returns>Library photo folder, and null if not found.</returns>
      public static IPhotoFolder GetLibraryFolder(this IPhotoFolderList This)
      {
         // The first folder in the Library category wins, and null means there is none.
         foreach (IPhotoFolder folder in This)
         {
            if (folder.Category == MediaFolderCategory.Library)
               return folder;
         }
         return null;
      }

      /// <summary>
      /// Find folder in list by id.
      /// </summary>
      /// <param name="folderId">Folder id to find.</param>
      /// <returns>Found photo folder, and null if not found.</returns>
      public static IPhotoFolder Find(this IPhotoFolderList This, object folderId)
      {
         foreach (IPhotoFolder folder in This)
         {
            // object.Equals handles a null id and boxed values, so equal ids of the same value
            // type still match.
            if (object.Equals(folder.Id, folderId))
               return folder;
         }
         return null;
      }
   }
}
