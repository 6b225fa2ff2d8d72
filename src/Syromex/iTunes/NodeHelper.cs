/*
 * Turns the 4-byte signatures at the current stream position into node objects and keeps
 * diagnostics about the parsed tree. Parse looks each signature up in a table that marks it as a
 * container or a leaf Node. Anything unknown is rewound and read as raw bytes by UnknownNode, and
 * every created node then parses itself. NodeContainer.NodesCollection calls Parse for each child,
 * so recursion through nested containers runs through this class. InitLog and UnInitLog attach and
 * detach a timestamping trace listener, and AssetHohmType collects hohm kind values that the
 * HohmKind enum does not define.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
namespace Syromex.iTunes
{
    public static class NodeHelper
    {
        static TraceListener mLogListener;
        /// <summary>
        /// Maps each known signature to 0 for NodeContainer or 1 for Node; built on the first Parse
        /// call and reused afterwards.
        /// </summary>
        static Dictionary<string, int> mSignatureKinds;
        /// <summary>
        /// Starts a fresh collection of unknown hohm kinds and routes Trace output to a file in the
        /// temp folder, flushing after every write.
        /// </summary>
        public static void InitLog()
        {
            UnknownHohmKinds.Clear();
            mLogListener = new TimestampTraceListener(Path.Combine(Path.GetTempPath(), Res.str_NodeHelper_LogFileName));
            mLogListener.TraceOutputOptions |= TraceOptions.DateTime;
            Trace.AutoFlush = true;
            Trace.Listeners.Add(mLogListener);
        }
        /// <summary>
        /// Expects InitLog to have run first, since it removes and disposes the listener that
        /// InitLog created.
        /// </summary>
        public static void UnInitLog()
        {
            Trace.Listeners.Remove(mLogListener);
            mLogListener.Dispose();
        }
        internal class TimestampTraceListener : System.Diagnostics.TextWriterTraceListener
        {
            public TimestampTraceListener(string fileName)
                : base(fileName)
            {
            }

            /// <summary>
            /// When the DateTime option is set, as InitLog does, each line is prefixed with the
            /// current local time and a separator; plain Write calls get no prefix.
            /// </summary>
            public override void WriteLine(string message)
            {
                if ((TraceOutputOptions & TraceOptions.DateTime) == TraceOptions.DateTime)
                {//输出时间戳
                    base.Write(DateTime.Now.ToString());
                    base.Write(Res.str_NodeHelper_CK);
                }
                base.WriteLine(message);
            }
        }
        internal static List<int> UnknownHohmKinds = new List<int>();
        /// <summary>
        /// Only containers whose Signature equals "hohm" are examined. The Kind read through the
        /// Hohm wrapper is compared with every HohmKind value, and a kind that matches none is
        /// recorded once in UnknownHohmKinds.
        /// </summary>
        public static void AssetHohmType(String title, INode node, Endian endian)
        {
            if (node is NodeContainer)
            {
                NodeContainer hohmNode = (NodeContainer)node;
                if (hohmNode.Signature == "hohm")
                {
                    Hohm hohm2 = new Hohm(hohmNode, endian);

                    bool bHadDefine = false;
                    foreach (HohmKind kind in Enum.GetValues(typeof(HohmKind)))
                    {
                        if (kind == hohm2.Kind)
                        {
                            bHadDefine = true;
                            break;
                        }
                    }
                    if (!bHadDefine)
                        if ((!UnknownHohmKinds.Contains((int)hohm2.Kind)))
                            UnknownHohmKinds.Add((int)hohm2.Kind);
                }
            }
        }

        public static INode Parse(BinaryReader reader, long length)
        {
            string signature = Util.ReadSignature(reader);

            INode node = null;

            if (null != signature)
            {
                if (mSignatureKinds == null)
                {
                    Dictionary<string, int> signatureKinds = new Dictionary<string, int>(15);
                    signatureKinds.Add(Res.str_hohm, 0);
                    signatureKinds.Add(Res.str_hfmc, 0);
                    signatureKinds.Add(Res.str_hiph, 0);
                    signatureKinds.Add(Res.str_hipc, 0);
                    signatureKinds.Add(Res.str_hrcc, 0);
                    signatureKinds.Add(Res.str_hral, 0);
                    signatureKinds.Add(Res.str_hpop, 0);
                    signatureKinds.Add(Res.str_hdsv, 1);
                    signatureKinds.Add(Res.str_hlac, 1);
                    signatureKinds.Add(Res.str_hibk, 1);
                    signatureKinds.Add(Res.str_rhiph, 1);
                    signatureKinds.Add(Res.str_path, 1);
                    signatureKinds.Add(Res.str_hrgb, 1);
                    signatureKinds.Add(Res.str_htgb, 1);
                    signatureKinds.Add(Res.str_hpgb, 1);
                    mSignatureKinds = signatureKinds;
                }

                int k;
                if (mSignatureKinds.TryGetValue(signature, out k))
                {
                    switch (k)
                    {
                        case 0:
                            node = new NodeContainer();
                            (node as NodeContainer).Signature = signature;
                            break;
                        case 1:
                            node = new Node();
                            (node as Node).Signature = signature;
                            break;
                        default:
                            break;
                    }
                }
            }
            // Reached for a null or unlisted signature; stepping back 4 bytes makes the raw data
            // start at the signature, so writing the UnknownNode reproduces those bytes.
            if (null == node)
            {
                reader.BaseStream.Position -= 4;

                // An UnknownNode takes up to length bytes, clamped to the stream end, so an
                // unlisted signature absorbs the rest of that range rather than a single node.
                node = new UnknownNode();
            }

            if (null != node)
                node.Parse(reader, (int)length);

            return node;
        }

        /// <summary>
        /// Treats whatever follows as a container without consulting the signature table, so the
        /// caller must know that the next node is one.
        /// </summary>
        public static NodeContainer ParseNodeContainer(BinaryReader reader, long length)
        {
            string signature = Util.ReadSignature(reader);

            NodeContainer node = new NodeContainer();
            node.Signature = signature;
            node.Parse(reader, length);

            return node;
        }

        public static bool Write(BinaryWriter writer, INode node)
        {
            return node.Write(writer);
        }
    }
}
