/*
 * Declares the members shared by folders: an editable title, a category, attributes and an
 * asynchronous thumbnail request.
 */
using System.Drawing;

namespace ZALRELIN.Device
{
    public interface IBaseFolder
    {
        string Title { get; set; }
        MediaFolderCategory Category { get; }
        MediaAttributes Attributes { get; }
        /// <summary>
        /// The thumbnail goes into the given storage, and the call returns an IAsyncTask together
        /// with the completed handler and userState.
        /// </summary>
        IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState);
    }
}
