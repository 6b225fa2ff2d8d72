/*
 * Keeps contact property labels in memory for the manager and looks them up by id, by name or by
 * type. Read and write do nothing and report success, so labels come only from Add. Each lookup
 * returns the first match in list order.
 */
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace App.Backup.Internal
{
    internal class ContactPropertyLabelList : SyncedCollection<IContactPropertyLabel>, IContactPropertyLabelList, IMobileReadSync, IMobileSync, System.Collections.ICollection, System.Collections.IEnumerable, IMobileWriteSync
    {
        private const string LabelsFileName = "Labels.list";
        private MobileContactManager manager;
        
        public ContactPropertyLabelList(MobileContactManager manager)
        {
            this.manager = manager;
        }
        protected override bool OnRead(AsyncTask task, object state) { return true; }
        protected override bool OnWrite(AsyncTask task, object state) { return true; }

        public IContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType type, PropertyLabelKind kind)
        {
            ContactPropertyLabel rt = new ContactPropertyLabel(id, labelName, dispName, type, kind);
            base.Add(rt);
            return rt;
        }
        /// <summary>
        /// Needs an exact type match here, while FindByName accepts a label sharing any type bit.
        /// </summary>
        public IContactPropertyLabel Find(int id, PropertyLabelType type)
        {
            foreach (IContactPropertyLabel label in this)
            {
                if (label.Id == id)
                {
                    if(label.LabelType == type)
                    {
                        return label;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// A string that parses as an integer is treated as an id, so a label whose name is "12" is
        /// only reached as id 12; any other string is matched by name over preset and user labels.
        /// </summary>
        public IContactPropertyLabel Find(string idName, PropertyLabelType type)
        {
            int id;
            if (int.TryParse(idName, out id))
            {
                return Find(id, type);
            }
            return FindByName(idName, type, PropertyLabelKind.Preset | PropertyLabelKind.User);
        }
        public IContactPropertyLabel FindByName(string name, PropertyLabelType type, PropertyLabelKind kind)
        {
            foreach (IContactPropertyLabel label in this)
            {
                // A label passes when it shares at least one type bit and one kind bit with the
                // request and its label name matches case-insensitively.
                if ((label.LabelType & type) != PropertyLabelType.None)
                {
                    if ((label.Kind & kind) != PropertyLabelKind.None)
                    {
                        if (0 == string.Compare(name, label.LabelName, true))
                        {
                            return label;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Takes labels whose type includes every bit of the requested type and skips one whose
        /// display name equals the last label taken, so only repeats in a row are dropped. Example:
        /// matching names Home, Home, Work, Home give Home, Work, Home.
        /// </summary>
        public IContactPropertyLabel[] GetLabels(PropertyLabelType type)
        {
            List<IContactPropertyLabel> labels = new List<IContactPropertyLabel>();
            string lastName = string.Empty;
            foreach(IContactPropertyLabel label in this)
            {
                if ((label.LabelType & type) == type)
                {
                    if (label.Name != lastName)
                    {
                        lastName = label.Name;
                        labels.Add(label);
                    }
                }
            }
            return labels.ToArray();
        }

        IContactPropertyLabel IContactPropertyLabelList.this[int index] { get { return base[index]; } }
    }
}
