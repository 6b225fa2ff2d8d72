/*
 * Value type that holds a contact's name parts and builds a display name from them. The
 * constructors store each part with null replaced by an empty string. Full returns the stored full
 * name when one is set, and otherwise calls GetFullName with the parts. GetFullName picks
 * family-first or given-first order, and ConcatName joins the parts with single spaces.
 */
using System;
using System.Text;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 提供对联系人的姓名的抽象
    /// NOTE: STRUCT!
    /// </summary>
    public struct ContactName
    {
        private string _firstName;
        private string _middleName;
        private string _lastName;
        private string _prefix;
        private string _suffix;
        /// <summary>
        /// Stored full name. When it is null or empty, Full composes a name from the parts instead.
        /// </summary>
        private string fullName;

        /// <summary>
        /// Chains to the six-part constructor, so the middle name, prefix and suffix become empty
        /// strings.
        /// </summary>
        public ContactName(string full, string firstName, string lastName)
            : this(full, firstName, String.Empty, lastName, String.Empty, String.Empty)
        {
        }
        public ContactName(string full, string firstName, string middleName, string lastName)
            : this(full, firstName, middleName, lastName, String.Empty, String.Empty)
        {
        }
        /// <summary>
        /// Null arguments become String.Empty. However, default(ContactName) and the property
        /// setters can still leave null fields.
        /// </summary>
        public ContactName(string full, string firstName, string middleName, string lastName, string prefix, string suffix)
        {
            fullName = full ?? String.Empty;
            _firstName = firstName ?? String.Empty;
            _middleName = middleName ?? String.Empty;
            _lastName = lastName ?? String.Empty;
            _prefix = prefix ?? String.Empty;
            _suffix = suffix ?? String.Empty;
        }

        /// <summary>
        /// 名字
        /// </summary>
        public string First
        {
            get { return _firstName; }
            set { _firstName = value; }
        }

        /// <summary>
        /// 中间名
        /// </summary>
        public string Middle
        {
            get { return _middleName; }
            set { _middleName = value; }
        }

        /// <summary>
        /// 姓氏
        /// </summary>
        public string Last
        {
            get { return _lastName; }
            set { _lastName = value; }
        }

        /// <summary>
        /// 前辍
        /// </summary>
        public string Prefix
        {
            get { return _prefix; }
            set { _prefix = value; }
        }

        /// <summary>
        /// 后辍
        /// </summary>
        public string Suffix
        {
            get { return _suffix; }
            set { _suffix = value; }
        }

        /// <summary>
        /// Raw stored full name with no fallback. It can be empty even while Full returns a
        /// composed name.
        /// </summary>
        public string FullInternal
        {
            get { return fullName; }
            set { fullName = value; }
        }

        /// <summary>
        /// The getter composes from all five parts with noSpaceForFarEast on and NameOrder.Auto.
        /// The setter shares its field with FullInternal, so assigning an empty string brings back
        /// the composed form.
        /// </summary>
        public string Full
        {
            get { return GetFullName(fullName, _firstName, _middleName, _lastName, _prefix, _suffix, true, NameOrder.Auto); }
            set { fullName = value; }
        }

        /// <summary>
        /// Skips null or empty parts. A single space is added only when neither side of the join is
        /// whitespace. When noSpaceForFarEast is set, the space is also dropped if either
        /// neighbour is CJK.
        /// </summary>
        private static void ConcatName(StringBuilder sb, string part, bool noSpaceForFarEast, bool prevIsCJK, bool currIsCJK)
        {
            if (!String.IsNullOrEmpty(part))
            {
                // The first non-empty part never gets a leading space.
                if (sb.Length > 0)
                {
                    if ((!Char.IsWhiteSpace(sb[sb.Length - 1]) && !Char.IsWhiteSpace(part[0])) &&
                        (!noSpaceForFarEast || (!currIsCJK && !prevIsCJK)))
                    {
                        sb.Append(' ');
                    }
                }
                sb.Append(part);
            }
        }

        /// <summary>
        /// Example: first John and last Smith in a non-CJK culture give John Smith with Auto. With
        /// FamilyGivenName they give Smith John, still spaced because neither part is CJK.
        /// </summary>
        public static string GetFullName(string firstName, string middleName, string lastName, string prefix, string suffix, bool noSpaceForFarEast, NameOrder order)
        {
            bool isCJKLast = StringUtils.ContainsCJK(lastName);
            bool isCJKFirst = StringUtils.ContainsCJK(firstName);
            bool isCJKMiddle = StringUtils.ContainsCJK(middleName);
            bool isCJKPrefix = StringUtils.ContainsCJK(prefix);
            bool isCJKSuffix = StringUtils.ContainsCJK(suffix);
            bool containsCJK = (isCJKFirst || isCJKLast || isCJKMiddle || isCJKPrefix || isCJKSuffix);

            StringBuilder sb = new StringBuilder();
            // Family-first order is used when any part has CJK text, when FamilyGivenName is
            // requested, or when Auto meets a CJK culture; CJK content overrides the requested
            // order.
            if (containsCJK || order == NameOrder.FamilyGivenName || (order == NameOrder.Auto && StringUtils.IsCJKCulture()))
            {
                ConcatName(sb, prefix, false, false, isCJKPrefix);
                // Each call passes the CJK flag of the part listed before it, even if that part
                // was empty. For example, last 王 and first Anna with noSpaceForFarEast give 王Anna.
                ConcatName(sb, lastName, noSpaceForFarEast, isCJKPrefix, isCJKLast);
                ConcatName(sb, firstName, noSpaceForFarEast, isCJKLast, isCJKFirst);
                ConcatName(sb, middleName, noSpaceForFarEast, isCJKFirst, isCJKMiddle);
                ConcatName(sb, suffix, noSpaceForFarEast, isCJKMiddle, isCJKSuffix);
            }
            else
            {
                // Every flag is false here, so non-empty parts are always space-separated unless a
                // side is already whitespace.
                ConcatName(sb, prefix, false, false, false);
                ConcatName(sb, firstName, false, false, false);
                ConcatName(sb, middleName, false, false, false);
                ConcatName(sb, lastName, false, false, false);
                ConcatName(sb, suffix, false, false, false);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns fullName when it is non-empty. Otherwise it composes from the first, middle and
        /// last names, with prefix and suffix left empty.
        /// </summary>
        public static string GetFullName(string fullName, string firstName, string middleName, string lastName, bool noSpaceForFarEast, NameOrder order)
        {
            if (String.IsNullOrEmpty(fullName))
            {
                return GetFullName(firstName, middleName, lastName, String.Empty, String.Empty, noSpaceForFarEast, order);
            }

            return fullName;
        }
        /// <summary>
        /// Same shortcut, but it keeps the prefix and suffix; this is the overload Full calls.
        /// </summary>
        public static string GetFullName(string fullName, string firstName, string middleName, string lastName, string prefix, string suffix, bool noSpaceForFarEast, NameOrder order)
        {
            if (String.IsNullOrEmpty(fullName))
            {
                return GetFullName(firstName, middleName, lastName, prefix, suffix, noSpaceForFarEast, order);
            }
            return fullName;
        }
    }
}
