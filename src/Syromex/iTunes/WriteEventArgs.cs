/*
 * Carries the BinaryWriter to WriteEvent handlers, so a handler can emit an UnknownNode's bytes
 * itself.
 */
namespace Syromex.iTunes
{
    using System;
    using System.IO;

    public partial class WriteEventArgs : EventArgs
    {
        private BinaryWriter _writer;

        public WriteEventArgs(BinaryWriter writer)
        {
            this._writer = writer;
        }

        public BinaryWriter Writer
        {
            get { return _writer; }
        }
    }
}
