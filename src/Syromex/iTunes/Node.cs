/*
 * Holds a simple record of signature, 32-bit total length and payload, outside the DotBase
 * hierarchy. Parse counts 4 signature bytes toward the length without reading them. Write emits
 * the signature, then a length 8 greater than the payload, then the payload.
 */
using System;
using System.IO;

namespace Syromex.iTunes
{    
    public class Node : INode
    {
        String signature;
        /// <summary>
        /// The parameterless constructor leaves this null, so Write and Size need Parse or the
        /// Header setter first.
        /// </summary>
        byte[] data;
        long position;

        public Node(String signature, byte[] header)
        {
            this.signature = signature;
            data = header;
        }

        public Node()
        {
            signature = String.Empty;
        }

        public bool Parse(BinaryReader reader, long length)
        {            
            position = reader.BaseStream.Position;
            int read = 0x4;         // Size of signature

            uint recordLength = reader.ReadUInt32();            
            read += 4;

            long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
            // Rejects totals below 8 or running past the stream end. A total of 24 needs 16 bytes
            // left and reads 16.
            if (recordLength < read || (long)recordLength - read > remaining)
                throw new InvalidDataException(
                    $"Node length [{recordLength}] at [0x{position:x6}] is out of range"
                );

            data = reader.ReadBytes((int)(recordLength - read));
            read += data.Length;

            return true;
        }

        public bool Write(BinaryWriter writer)
        {
            Util.WriteSignature(writer, signature);
            
            // BinaryWriter writes this int little-endian. The 8 covers the signature and this
            // field.
            writer.Write(8 + data.Length);
            writer.Write(data);

            return true;
        }

        public String Signature 
        {
            get
            {
                return signature;
            }

            internal set
            {
                signature = value;
            }
        }

        public byte[] Header
        {
            get
            {
                return data;
            }

            set
            {
                data = value;
            }
        }

        public long Offset
        {
            get
            {
                return position;
            }
        }

        public int Size
        {
            get
            {
                int res = 8 + data.Length;

                return res;
            }
        }
    }
}
