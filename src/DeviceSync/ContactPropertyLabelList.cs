using System.Collections.Generic;
using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// The labels the contacts' properties use, gathered while the contacts are read.
    /// </summary>
    internal class ContactPropertyLabelList : DataItemList<PropertyLabel, IContactPropertyLabel>, IContactPropertyLabelList
    {
        public IContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType type, PropertyLabelKind kind)
        {
            PropertyLabel label = new PropertyLabel(id, labelName, dispName, type, kind);
            Add(label);
            return label;
        }

        /// <summary>
        /// Returns the label of that name and type, first adding it as a user label when it is not
        /// there yet.
        /// </summary>
        public IContactPropertyLabel CheckAdd(string labelName, PropertyLabelType type)
        {
            IContactPropertyLabel label = Find(labelName, type);
            if (label == null)
                label = Add(Count + 1, labelName, labelName, type, PropertyLabelKind.User);
            return label;
        }

        public IContactPropertyLabel Find(int id, PropertyLabelType type)
        {
            foreach (IContactPropertyLabel label in this)
            {
                if (label.Id == id && label.LabelType == type)
                    return label;
            }
            return null;
        }

        public IContactPropertyLabel Find(string labelName, PropertyLabelType type)
        {
            foreach (IContactPropertyLabel label in this)
            {
                if (label.LabelName == labelName && label.LabelType == type)
                    return label;
            }
            return null;
        }

        public IContactPropertyLabel[] GetLabels(PropertyLabelType type)
        {
            List<IContactPropertyLabel> labels = new List<IContactPropertyLabel>();
            foreach (IContactPropertyLabel label in this)
            {
                if ((label.LabelType & type) == type)
                    labels.Add(label);
            }
            return labels.ToArray();
        }
    }
}
