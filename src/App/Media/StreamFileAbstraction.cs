/*
 * Adapts one already-open stream to TagLib's file-abstraction interface, so tags can be read from
 * and written back to a stream instead of a path.
 */
using System;
using System.IO;
using IPicture = TagLib.IPicture;
using MediaTypes = TagLib.MediaTypes;
using TagTypes = TagLib.TagTypes;
using App.Media;

namespace App.Media
{
    internal class StreamFileAbstraction : TagLib.File.IFileAbstraction
    {
        private String name;
        private Stream stream;

        public StreamFileAbstraction(String name, Stream stream)
        {
            this.name = name;
            this.stream = stream;
        }

        public String Name
        {
            get { return name; }
        }

        public Stream ReadStream
        {
            get { return stream; }
        }

        public Stream WriteStream
        {
            get { return stream; }
        }

        /// <summary>
        /// Does nothing, so TagLib never closes the stream; the code that supplied it must.
        /// </summary>
        public void CloseStream(Stream stream)
        {
        }
    }
}
