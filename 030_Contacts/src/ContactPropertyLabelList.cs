namespace Contacts {
   using ZALRELIN.Device;
   using System.Collections.Generic;
   using DORLAVIO.Localization;
   using System;

   /// <summary>
   /// Holds the built-in contact field labels. An Id is unique only together with LabelType:
   /// 1561/1570 text is reused under ids 33, 258, 260 and 273 for Text, Number, Email and Internet.
   /// </summary>
   internal class ContactPropertyLabelList : List<IContactPropertyLabel>, IContactPropertyLabelList {
      public ContactPropertyLabel AddLabel(int id, string labelName,
                                           string name,
                                           PropertyLabelType labelType, PropertyLabelKind kind) {
         var h = new ContactPropertyLabel(id, labelName, name,
                                          labelType, kind);
         Add(h);
         return h;
      }

      /// <summary>
      /// Explicit interface entry that forwards to AddLabel, so callers holding the interface get
      /// the same concrete label the public overload returns.
      /// </summary>
      IContactPropertyLabel IContactPropertyLabelList.Add(int id, string labelName, string name,
                                                          PropertyLabelType labelType, PropertyLabelKind kind) {
         return AddLabel(id, labelName, name, labelType,
                         kind);
      }

      /// <summary>
      /// Convenience overload; labels added without a kind are always Standard.
      /// </summary>
      public ContactPropertyLabel AddLabel(int id, string labelName, string name,
                                           PropertyLabelType labelType) {
         return AddLabel(id, labelName, name, labelType,
                         PropertyLabelKind.Standard);
      }

      /// <summary>
      /// Both Id and LabelType must match exactly, because one id is not unique across types. The
      /// first match in insertion order wins, and a missing pair yields null.
      /// </summary>
      public IContactPropertyLabel Find(int id, PropertyLabelType type) {
         foreach (IContactPropertyLabel i in this) {
            if (i.Id == id) {
               if (i.LabelType == type) return i;
            }
         }
         return null;
      }

      /// <summary>
      /// A name that does not parse as an integer, such as null, empty or text, returns null
      /// instead of throwing. "258" with Number finds the entry added as id 258.
      /// </summary>
      public IContactPropertyLabel Find(string idName, PropertyLabelType type) {
         int id;
         if (int.TryParse(idName, out id)) return Find(id, type);
         return null;
      }

      /// <summary>
      /// Tests the type as a bit mask, unlike Find, which needs equality. Passing several flags
      /// ORed together returns labels of any of those types in list order. A zero mask always
      /// returns an empty array, never null.
      /// </summary>
      public IContactPropertyLabel[] GetLabels(PropertyLabelType type) {
         var l = new List<IContactPropertyLabel>();
         foreach (IContactPropertyLabel i in this) {
            if ((i.LabelType & type) != 0) {
               l.Add(i);
            }
         }
         return l.ToArray();
      }

      /// <summary>
      /// Uses the same exact-match rule as Find but returns String.Empty instead of null when
      /// nothing matches, so callers can display the result directly.
      /// </summary>
      public string GetLabelName(int id, PropertyLabelType labelType) {
         foreach (var output in this) {
            if (output.Id == id) {
               if (output.LabelType == labelType) {
                  return output.Name;
               }
            }
         }
         return String.Empty;
      }

      IContactPropertyLabel IContactPropertyLabelList.this[int index] { get { return base[index]; } }

      /// <summary>
      /// Fills the fixed label table. Insertion order is the order GetLabels returns, so reordering
      /// these calls changes what the user sees.
      /// </summary>
      public ContactPropertyLabelList() {
         // Each entry passes the StringTable key as LabelName and looks up localized text through
         // ML.GetText, giving it the same key as its fallback.
         AddLabel(33,
                  StringTable.GetString(1561),
                  ML.GetText(StringTable.GetString(1570), StringTable.GetString(1561)),
                  PropertyLabelType.Text);
         AddLabel(34,
                  StringTable.GetString(1368),
                  ML.GetText(StringTable.GetString(1351), StringTable.GetString(1368)),
                  PropertyLabelType.Text);
         AddLabel(64,
                  StringTable.GetString(1587),
                  ML.GetText(StringTable.GetString(1600), StringTable.GetString(1587)),
                  PropertyLabelType.Text);
         AddLabel(35,
                  StringTable.GetString(1621),
                  ML.GetText(StringTable.GetString(1630), StringTable.GetString(1621)),
                  PropertyLabelType.Text);
         AddLabel(36,
                  StringTable.GetString(1647),
                  ML.GetText(StringTable.GetString(1654), StringTable.GetString(1647)),
                  PropertyLabelType.Text);
         AddLabel(32,
                  StringTable.GetString(1669),
                  ML.GetText(StringTable.GetString(1680), StringTable.GetString(1669)),
                  PropertyLabelType.Text);
         AddLabel(96,
                  StringTable.GetString(1699),
                  ML.GetText(StringTable.GetString(1710), StringTable.GetString(1699)),
                  PropertyLabelType.Text);
         AddLabel(37,
                  StringTable.GetString(1729),
                  ML.GetText(StringTable.GetString(1738), StringTable.GetString(1729)),
                  PropertyLabelType.Text);
         AddLabel(80,
                  StringTable.GetString(1755),
                  ML.GetText(StringTable.GetString(1762), StringTable.GetString(1755)),
                  PropertyLabelType.Text);
         AddLabel(112,
                  StringTable.GetString(1777),
                  ML.GetText(StringTable.GetString(1786), StringTable.GetString(1777)),
                  PropertyLabelType.Text);
         AddLabel(48,
                  StringTable.GetString(1803),
                  ML.GetText(StringTable.GetString(1814), StringTable.GetString(1803)),
                  PropertyLabelType.Text);
         AddLabel(65,
                  StringTable.GetString(1833),
                  ML.GetText(StringTable.GetString(1856), StringTable.GetString(1833)),
                  PropertyLabelType.Text);
         AddLabel(81,
                  StringTable.GetString(1885),
                  ML.GetText(StringTable.GetString(1902), StringTable.GetString(1885)),
                  PropertyLabelType.Text);
         AddLabel(97,
                  StringTable.GetString(1925),
                  ML.GetText(StringTable.GetString(1946), StringTable.GetString(1925)),
                  PropertyLabelType.Text);
         AddLabel(113,
                  StringTable.GetString(1973),
                  ML.GetText(StringTable.GetString(1992), StringTable.GetString(1973)),
                  PropertyLabelType.Text);
         AddLabel(66,
                  StringTable.GetString(2017),
                  ML.GetText(StringTable.GetString(2040), StringTable.GetString(2017)),
                  PropertyLabelType.Text);
         AddLabel(82,
                  StringTable.GetString(2069),
                  ML.GetText(StringTable.GetString(2086), StringTable.GetString(2069)),
                  PropertyLabelType.Text);
         AddLabel(98,
                  StringTable.GetString(2109),
                  ML.GetText(StringTable.GetString(2130), StringTable.GetString(2109)),
                  PropertyLabelType.Text);
         AddLabel(114,
                  StringTable.GetString(2157),
                  ML.GetText(StringTable.GetString(2176), StringTable.GetString(2157)),
                  PropertyLabelType.Text);
         // From here on, earlier text keys are reused with new ids. Find keeps them apart only
         // through the LabelType argument.
         AddLabel(258,
                  StringTable.GetString(1561),
                  ML.GetText(StringTable.GetString(1570), StringTable.GetString(1561)),
                  PropertyLabelType.Number);
         AddLabel(257,
                  StringTable.GetString(1368),
                  ML.GetText(StringTable.GetString(1351), StringTable.GetString(1368)),
                  PropertyLabelType.Number);
         AddLabel(256,
                  StringTable.GetString(1669),
                  ML.GetText(StringTable.GetString(1680), StringTable.GetString(1669)),
                  PropertyLabelType.Number);
         AddLabel(260,
                  StringTable.GetString(1561),
                  ML.GetText(StringTable.GetString(1570), StringTable.GetString(1561)),
                  PropertyLabelType.Email);
         AddLabel(261,
                  StringTable.GetString(1368),
                  ML.GetText(StringTable.GetString(1351), StringTable.GetString(1368)),
                  PropertyLabelType.Email);
         AddLabel(259,
                  StringTable.GetString(1669),
                  ML.GetText(StringTable.GetString(1680), StringTable.GetString(1669)),
                  PropertyLabelType.Email);
         AddLabel(273,
                  StringTable.GetString(1561),
                  ML.GetText(StringTable.GetString(1570), StringTable.GetString(1561)),
                  PropertyLabelType.Internet);
         AddLabel(274,
                  StringTable.GetString(1368),
                  ML.GetText(StringTable.GetString(1351), StringTable.GetString(1368)),
                  PropertyLabelType.Internet);
         AddLabel(272,
                  StringTable.GetString(1669),
                  ML.GetText(StringTable.GetString(1680), StringTable.GetString(1669)),
                  PropertyLabelType.Internet);
         AddLabel(288,
                  StringTable.GetString(2201),
                  ML.GetText(StringTable.GetString(2208), StringTable.GetString(2201)),
                  PropertyLabelType.Web_page);
         AddLabel(289,
                  StringTable.GetString(2223),
                  ML.GetText(StringTable.GetString(2230), StringTable.GetString(2223)),
                  PropertyLabelType.Web_page);
         AddLabel(304,
                  StringTable.GetString(2245),
                  ML.GetText(StringTable.GetString(2254), StringTable.GetString(2245)),
                  PropertyLabelType.Web_page);
         // The Department entry reuses the 1368/1351 strings; it differs from id 34 by both id and
         // type.
         AddLabel(1,
                  StringTable.GetString(1368),
                  ML.GetText(StringTable.GetString(1351), StringTable.GetString(1368)),
                  PropertyLabelType.Department);
         AddLabel(9,
                  StringTable.GetString(2271),
                  ML.GetText(StringTable.GetString(2288), StringTable.GetString(2271)),
                  PropertyLabelType.Category);
         AddLabel(19,
                  StringTable.GetString(2313),
                  ML.GetText(StringTable.GetString(2336), StringTable.GetString(2313)),
                  PropertyLabelType.Category);
      }
   }
}
