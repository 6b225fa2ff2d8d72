/*
 * Builds a fixed catalogue of contact property labels in its constructor and answers lookups over
 * it. Each entry pairs a numeric id with a label name from StringTable and a display name from
 * ML.GetText, and records the PropertyLabelType it applies to. Every constructor entry is Preset.
 * Find and GetLabelName need the id and the exact type to match, while GetLabels treats the type
 * as a bit mask.
 */
namespace Contacts {
   using ZALRELIN.Device;
   using System.Collections.Generic;
   using DORLAVIO.Localization;
   using System;

   internal class ContactPropertyLabelList : List<IContactPropertyLabel>, IContactPropertyLabelList {
      /// <summary>
      /// Creates the label, appends it to the end of the list and returns the concrete object. A
      /// repeated id and type pair is not rejected; Find and GetLabelName then return the earlier
      /// entry.
      /// </summary>
      public ContactPropertyLabel AddLabel(int id, string labelName,
                                           string name,
                                           PropertyLabelType labelType, PropertyLabelKind kind) {
         var h = new ContactPropertyLabel(id, labelName, name,
                                          labelType, kind);
         Add(h);
         return h;
      }

      /// <summary>
      /// The interface form forwards to AddLabel, so both paths build the same concrete
      /// ContactPropertyLabel.
      /// </summary>
      IContactPropertyLabel IContactPropertyLabelList.Add(int id, string labelName, string name,
                                                          PropertyLabelType labelType, PropertyLabelKind kind) {
         return AddLabel(id, labelName, name, labelType,
                         kind);
      }

      /// <summary>
      /// Convenience overload; labels added without a kind are always Preset.
      /// </summary>
      public ContactPropertyLabel AddLabel(int id, string labelName, string name,
                                           PropertyLabelType labelType) {
         return AddLabel(id, labelName, name, labelType,
                         PropertyLabelKind.Preset);
      }

      /// <summary>
      /// Linear scan in which both the id and LabelType must be equal. For example, asking for id
      /// 33 with PropertyLabelType.Email returns null, because the constructor registers 33 only as
      /// Number.
      /// </summary>
      public IContactPropertyLabel Find(int id, PropertyLabelType type) {
         foreach (IContactPropertyLabel i in this) {
            if (i.Id == id) {
               if (i.LabelType == type) return i;
            }
         }
         return null;
      }

      public IContactPropertyLabel Find(string idName, PropertyLabelType type) {
         int id;
         // Only decimal integer text resolves: "260" finds the Email label 260. Null, empty or
         // non-numeric text such as "abc" returns null without scanning the list.
         if (int.TryParse(idName, out id)) return Find(id, type);
         return null;
      }

      public IContactPropertyLabel[] GetLabels(PropertyLabelType type) {
         var l = new List<IContactPropertyLabel>();
         foreach (IContactPropertyLabel i in this) {
            // The test is a bitwise AND, not equality. A type that combines the Number and Email
            // bits returns the labels of both groups, whereas Find given that same combined value
            // would match no entry.
            if ((i.LabelType & type) != 0) {
               l.Add(i);
            }
         }
         // Returns a new array in insertion order, empty when nothing matches. Changing the array
         // does not change the list.
         return l.ToArray();
      }

      /// <summary>
      /// Uses the same id-and-exact-type match as Find but returns only the display name.
      /// </summary>
      public string GetLabelName(int id, PropertyLabelType labelType) {
         foreach (var output in this) {
            if (output.Id == id) {
               if (output.LabelType == labelType) {
                  return output.Name;
               }
            }
         }
         // Returns String.Empty instead of null when nothing matches, so callers can use the
         // result directly as text.
         return String.Empty;
      }

      /// <summary>
      /// Exposes the base List indexer through the interface; an out-of-range index throws just as
      /// List does.
      /// </summary>
      IContactPropertyLabel IContactPropertyLabelList.this[int index] { get { return base[index]; } }

      /// <summary>
      /// Fills the list in a fixed order, which both GetLabels and the indexer follow. In each
      /// call, the label name is one StringTable entry, and the display name comes from ML.GetText
      /// given a second entry plus that same label name.
      /// </summary>
      public ContactPropertyLabelList() {
         AddLabel(33,
                  StringTable.GetString(1561),
                  ML.GetText(StringTable.GetString(1570), StringTable.GetString(1561)),
                  PropertyLabelType.Number);
         AddLabel(34,
                  StringTable.GetString(1368),
                  ML.GetText(StringTable.GetString(1351), StringTable.GetString(1368)),
                  PropertyLabelType.Number);
         AddLabel(64,
                  StringTable.GetString(1587),
                  ML.GetText(StringTable.GetString(1600), StringTable.GetString(1587)),
                  PropertyLabelType.Number);
         AddLabel(35,
                  StringTable.GetString(1621),
                  ML.GetText(StringTable.GetString(1630), StringTable.GetString(1621)),
                  PropertyLabelType.Number);
         AddLabel(36,
                  StringTable.GetString(1647),
                  ML.GetText(StringTable.GetString(1654), StringTable.GetString(1647)),
                  PropertyLabelType.Number);
         AddLabel(32,
                  StringTable.GetString(1669),
                  ML.GetText(StringTable.GetString(1680), StringTable.GetString(1669)),
                  PropertyLabelType.Number);
         AddLabel(96,
                  StringTable.GetString(1699),
                  ML.GetText(StringTable.GetString(1710), StringTable.GetString(1699)),
                  PropertyLabelType.Number);
         AddLabel(37,
                  StringTable.GetString(1729),
                  ML.GetText(StringTable.GetString(1738), StringTable.GetString(1729)),
                  PropertyLabelType.Number);
         AddLabel(80,
                  StringTable.GetString(1755),
                  ML.GetText(StringTable.GetString(1762), StringTable.GetString(1755)),
                  PropertyLabelType.Number);
         AddLabel(112,
                  StringTable.GetString(1777),
                  ML.GetText(StringTable.GetString(1786), StringTable.GetString(1777)),
                  PropertyLabelType.Number);
         AddLabel(48,
                  StringTable.GetString(1803),
                  ML.GetText(StringTable.GetString(1814), StringTable.GetString(1803)),
                  PropertyLabelType.Number);
         AddLabel(65,
                  StringTable.GetString(1833),
                  ML.GetText(StringTable.GetString(1856), StringTable.GetString(1833)),
                  PropertyLabelType.Number);
         AddLabel(81,
                  StringTable.GetString(1885),
                  ML.GetText(StringTable.GetString(1902), StringTable.GetString(1885)),
                  PropertyLabelType.Number);
         AddLabel(97,
                  StringTable.GetString(1925),
                  ML.GetText(StringTable.GetString(1946), StringTable.GetString(1925)),
                  PropertyLabelType.Number);
         AddLabel(113,
                  StringTable.GetString(1973),
                  ML.GetText(StringTable.GetString(1992), StringTable.GetString(1973)),
                  PropertyLabelType.Number);
         AddLabel(66,
                  StringTable.GetString(2017),
                  ML.GetText(StringTable.GetString(2040), StringTable.GetString(2017)),
                  PropertyLabelType.Number);
         AddLabel(82,
                  StringTable.GetString(2069),
                  ML.GetText(StringTable.GetString(2086), StringTable.GetString(2069)),
                  PropertyLabelType.Number);
         AddLabel(98,
                  StringTable.GetString(2109),
                  ML.GetText(StringTable.GetString(2130), StringTable.GetString(2109)),
                  PropertyLabelType.Number);
         AddLabel(114,
                  StringTable.GetString(2157),
                  ML.GetText(StringTable.GetString(2176), StringTable.GetString(2157)),
                  PropertyLabelType.Number);
         // These three Number entries reuse the string pairs of ids 33, 34 and 32. The same texts
         // therefore appear under the separate ids 258, 257 and 256.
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
         // The Email entries reuse those three string pairs again under their own ids. Lookups
         // tell them apart from the Number entries by id and by the type argument.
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
         // The InternetCall entries repeat the same three string pairs, distinguished only by id
         // and PropertyLabelType.
         AddLabel(273,
                  StringTable.GetString(1561),
                  ML.GetText(StringTable.GetString(1570), StringTable.GetString(1561)),
                  PropertyLabelType.InternetCall);
         AddLabel(274,
                  StringTable.GetString(1368),
                  ML.GetText(StringTable.GetString(1351), StringTable.GetString(1368)),
                  PropertyLabelType.InternetCall);
         AddLabel(272,
                  StringTable.GetString(1669),
                  ML.GetText(StringTable.GetString(1680), StringTable.GetString(1669)),
                  PropertyLabelType.InternetCall);
         // The WebSites entries each have their own pair of StringTable entries, not shared with
         // any other type.
         AddLabel(288,
                  StringTable.GetString(2201),
                  ML.GetText(StringTable.GetString(2208), StringTable.GetString(2201)),
                  PropertyLabelType.WebSites);
         AddLabel(289,
                  StringTable.GetString(2223),
                  ML.GetText(StringTable.GetString(2230), StringTable.GetString(2223)),
                  PropertyLabelType.WebSites);
         AddLabel(304,
                  StringTable.GetString(2245),
                  ML.GetText(StringTable.GetString(2254), StringTable.GetString(2245)),
                  PropertyLabelType.WebSites);
         // The single Organization label reuses the string pair of Number id 34 under id 1.
         AddLabel(1,
                  StringTable.GetString(1368),
                  ML.GetText(StringTable.GetString(1351), StringTable.GetString(1368)),
                  PropertyLabelType.Organization);
         // Groups has two labels, ids 9 and 19, each with its own strings.
         // GetLabels(PropertyLabelType.Groups) returns them in this order.
         AddLabel(9,
                  StringTable.GetString(2271),
                  ML.GetText(StringTable.GetString(2288), StringTable.GetString(2271)),
                  PropertyLabelType.Groups);
         AddLabel(19,
                  StringTable.GetString(2313),
                  ML.GetText(StringTable.GetString(2336), StringTable.GetString(2313)),
                  PropertyLabelType.Groups);
      }
   }
}
