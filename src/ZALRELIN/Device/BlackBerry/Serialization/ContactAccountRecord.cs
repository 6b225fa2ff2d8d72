/*
 * Describes a contact account by name, type and kind, plus whether contacts can be added.
 */
namespace ZALRELIN.Device.BlackBerry.Serialization {
    using System;
    using App.Backup.Internal;

    internal class ContactAccountRecord:DataRecord {
        
        public string Name;

        public string Type;

        public AccountKind Kind;

        public bool CanAdd;
    }
}
