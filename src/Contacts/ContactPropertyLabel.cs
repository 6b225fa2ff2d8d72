/*
 * Immutable record for one contact property label: an id, a label name, a display name, the
 * PropertyLabelType it belongs to and its kind, all fixed by the constructor and exposed through
 * read-only properties.
 */
namespace Contacts {
   using ZALRELIN.Device;
   internal class ContactPropertyLabel : IContactPropertyLabel {
      // Methods
      public ContactPropertyLabel(int id, string labelName,
                                  string name, PropertyLabelType labelType,
                                  PropertyLabelKind kind) {
         this.id = id;
         this.labelName = labelName;
         this.name = name;
         this.labelType = labelType;
         this.kind = kind;
      }

      /// <summary>
      /// Returns the display name rather than labelName, so a label shows that text wherever it is
      /// printed or bound as a string.
      /// </summary>
      public override string ToString() {
         return name;
      }

      // Properties
      public int Id { get { return id; } }

      public string Name { get { return name; } }

      public string LabelName { get { return labelName; } }

      public PropertyLabelType LabelType { get { return labelType; } }

      public PropertyLabelKind Kind { get { return kind; } }

      // Fields
      private int id;
      private string name;
      private string labelName;
      private PropertyLabelType labelType;
      private PropertyLabelKind kind;
   }
}
