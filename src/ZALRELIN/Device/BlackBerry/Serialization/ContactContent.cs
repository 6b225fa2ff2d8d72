/*
 * Four container types, each wrapping one array of contact-related records (labels, groups,
 * accounts or contacts) so it can be serialized as a single unit.
 */
namespace ZALRELIN.Device.BlackBerry.Serialization {
    internal class LabelContent {

        public ContactPropertyLabelRecord[] Labels;
        public LabelContent() {
        }
    }

    internal class GroupContent {

        public ContactGroupRecord[] Groups;
        public GroupContent() {
        }
    }

    internal class AccountContent {

        public ContactAccountRecord[] Accounts;
        public AccountContent() {
        }
    }

    internal class ContactContent {

        public ContactRecord[] Contacts;
        public ContactContent() {
        }
    }
}
