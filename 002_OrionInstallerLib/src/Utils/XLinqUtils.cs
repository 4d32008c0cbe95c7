using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using log4net;

namespace OrionInstallerLib.Utils
{
    public class XLinqUtils
    {
        /// <summary>
        /// True if any element in the sequence is deep-equal to item. An empty sequence gives
        /// false.
        /// </summary>
        public static bool ContainsElement(IEnumerable<XElement> elements, XElement item)
        {
            if (elements == null) throw new ArgumentNullException("elements");
            if (item == null) throw new ArgumentNullException("item");
            return elements.Any(el => DeepEquals(el, item));
        }

        /// <summary>
        /// Deep Equality Comparer
        /// </summary>
        public static bool DeepEquals(XElement elLeft, XElement elRight)
        {
            if (elLeft == null) throw new ArgumentNullException("elLeft");
            if (elRight == null) throw new ArgumentNullException("elRight");
            if (elLeft.Name != elRight.Name) return false;
            if (!CollectionEqualityComparer.Equal(elLeft.Attributes(), elRight.Attributes(), EqualsXAttribute))
                return false;

            var descLeft = elLeft.Descendants().ToList();
            var descRight = elRight.Descendants().ToList();

            // Differing descendant counts reject the pair before the pairwise comparison below.
            var descCount = descLeft.Count;
            if (descCount != descRight.Count) return false;

            if (descCount != 0)
            {
                // Each descendant must occur as often on the other side as on its own, so the two
                // sides hold the same descendants, duplicates included.
                return descLeft.All(el1 => descLeft.Count(el2 => DeepEquals(el1, el2)) == descRight.Count(el2 => DeepEquals(el1, el2)));
            }
            // is leaf
            return (string)elLeft == (string)elRight;
        }

        /// <summary>
        /// Comparer for <seealso cref="XAttribute"/>
        /// </summary>
        public static bool EqualsXAttribute(XAttribute xa1, XAttribute xa2)
        {
            // A null attribute never matches, even when both are null.
            if (xa1 == null || xa2 == null) return false;
            return (xa1.Name == xa2.Name) && (xa1.Value == xa2.Value);
        }
    }
}
