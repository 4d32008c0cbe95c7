/*
 * Checks whether two sequences hold the same elements with the same counts, in any order, using a
 * caller-supplied equality function or, when that is null, `Equals`. Elements of the first
 * sequence are grouped into counters, and each element of the second sequence decrements its
 * group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OrionInstallerLib.Utils
{
     internal static class CollectionEqualityComparer
    {
        //Null safety missing
        public static bool Equal<T>(IEnumerable<T> i1, IEnumerable<T> i2, Func<T, T, bool> equal)
        {
            var concreteEqual = equal ?? CommonEquals;

            // Each tuple holds the first element seen for a group and its count. `Counter` is a
            // class, so the count can change through the tuple even though tuple items are
            // read-only.
            var counters = new List<Tuple<T, CollectionEqualityComparer.Counter>>();
            foreach (var e1 in i1)
            {
                // Linear search over the groups, so the whole check costs about n times m calls to
                // the equality function.
                var common = counters.Find(t => concreteEqual(t.Item1, e1));
                if (common != null)
                {
                    common.Item2.Value++;
                }
                else
                {
                    counters.Add(Tuple.Create(e1, new Counter()));
                }
            }

            foreach (var e2 in i2)
            {
                var common = counters.Find(t => concreteEqual(t.Item1, e2));
                if (common != null)
                {
                    common.Item2.Value--;
                }
                else
                {
                    // An element with no group in the first sequence means the sequences differ,
                    // so the method returns at once.
                    return false;
                }
            }

            // Example: {a,a,b} against {b,a,a} gives a:2, b:1, then a:0, b:0, so the result is
            // true. {a,a,b} against {a,b,b} leaves a at 1 and b at -1, so the result is false.
            return counters.All(b => b.Item2.Value == 0);
        }

        private static bool CommonEquals<T>(T x, T y)
        {
            if (x == null || y == null)
            {
                return false;
            }

            return x.Equals(y);
        }


        private class Counter
        {
            /// <summary>
            /// Starts at 1 because a counter is created by the first element of its group.
            /// </summary>
            public int Value = 1;
        }
    }
}
