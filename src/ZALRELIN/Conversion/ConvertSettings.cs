/*
 * Holds the options for a conversion job (output folder, what to do on completion, whether to
 * merge outputs and the merged file name) together with an encode-parameter object, and
 * round-trips them through XML. An instance can be built with a new EPEncodeParams, wrapped around
 * given parameters, copied from another IConvertSettings, or read back from an element written by
 * SaveToXml. The attribute names are loaded once from string resources, so reading and writing use
 * the same keys.
 */
using System;
using System.Text;
using System.Xml;
using ZALRELIN.Serialization;

namespace ZALRELIN.Conversion
{
    public class ConvertSettings : IConvertSettings
    {
        private static readonly string STR_OUTPUTLOCATION = StringResources.GetString(1);
        private static readonly string STR_OPENFOLDERONCOMPLETE = StringResources.GetString(30);
        private static readonly string STR_DELETEORIGINALFILE = StringResources.GetString(71);
        private static readonly string STR_ADDTOITUNES = StringResources.GetString(108);
        private static readonly string STR_MERGE = StringResources.GetString(131);
        private static readonly string STR_MERGEDFILENAME = StringResources.GetString(142);
        private static readonly string STR_ENCODEPARAMS = StringResources.GetString(171);

        public ConvertSettings()
        {
            EncodeParams = new EPEncodeParams();
        }

        public ConvertSettings(ZALRELIN.Device.IEncodeParams encodeParams)
        {
            EncodeParams = encodeParams;
        }

        public ConvertSettings(IConvertSettings source)
        {
            // The cast makes the copy fail with InvalidCastException when the source parameters
            // don't implement ICloneable; cloning keeps this copy from sharing its parameter
            // object with the source.
            EncodeParams = (ZALRELIN.Device.IEncodeParams)((ICloneable)source.EncodeParams).Clone();
            OutputLocation = source.OutputLocation;
            OpenFolderOnComplete = source.OpenFolderOnComplete;
            DeleteOriginalFile = source.DeleteOriginalFile;
            AddToITunes = source.AddToITunes;
            Merge = source.Merge;
            MergedFilename = source.MergedFilename;
        }

        public ConvertSettings(XmlElement node)
        {
            OutputLocation = node.GetAttribute(STR_OUTPUTLOCATION);
            // bool.Parse accepts the "True"/"False" text that bool.ToString writes in SaveToXml; a
            // missing attribute makes GetAttribute return an empty string, which bool.Parse
            // rejects with FormatException.
            OpenFolderOnComplete = bool.Parse(node.GetAttribute(STR_OPENFOLDERONCOMPLETE));
            DeleteOriginalFile = bool.Parse(node.GetAttribute(STR_DELETEORIGINALFILE));
            AddToITunes = bool.Parse(node.GetAttribute(STR_ADDTOITUNES));
            Merge = bool.Parse(node.GetAttribute(STR_MERGE));
            MergedFilename = node.GetAttribute(STR_MERGEDFILENAME);

            var encodeParamsElement = (XmlElement)XmlUtils.FindChildNode(node, STR_ENCODEPARAMS);

            // Without this child element, EncodeParams is left null, unlike in the other
            // constructors.
            if(encodeParamsElement != null)
            {
                EncodeParams = EPEncodeParams.FromXml(encodeParamsElement);
            }
        }

        public void SaveToXml(XmlElement node)
        {
            node.SetAttribute(STR_OUTPUTLOCATION, OutputLocation);
            node.SetAttribute(STR_OPENFOLDERONCOMPLETE, OpenFolderOnComplete.ToString());
            node.SetAttribute(STR_DELETEORIGINALFILE, DeleteOriginalFile.ToString());
            node.SetAttribute(STR_ADDTOITUNES, AddToITunes.ToString());
            node.SetAttribute(STR_MERGE, Merge.ToString());
            node.SetAttribute(STR_MERGEDFILENAME, MergedFilename);

            {
                // Uses the same child name that the XML constructor looks for, so saved parameters
                // are found again on load.
                var encodeParamsElement = XmlUtils.CheckAddChildElement(node, STR_ENCODEPARAMS);
                EncodeParams.SaveToXml(encodeParamsElement);
            }
        }

        /// <summary>
        /// The protected setter means only constructors or subclasses can replace the parameter
        /// object; callers can still change its contents.
        /// </summary>
        public ZALRELIN.Device.IEncodeParams EncodeParams { get; protected set; }
        public string OutputLocation { get; set; }
        public bool OpenFolderOnComplete { get; set; }
        public bool DeleteOriginalFile { get; set; }
        public bool AddToITunes { get; set; }
        public bool Merge { get; set; }
        public string MergedFilename { get; set; }
    }
}
