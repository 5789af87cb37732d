/*
 * Treats two string-keyed groupings as equal when their keys are equal, using ordinal string
 * comparison, so the groups' elements play no part. The hash comes from the key alone, and a null
 * grouping hashes to 0.
 */
#region using

using System.Collections.Generic;
using System.Linq;

#endregion

namespace Nortaren.ViewModels.BasedViewModels
{
    public class GroupingComparer<TElement> : IEqualityComparer<IGrouping<string, TElement>>
    {

        public bool Equals(IGrouping<string, TElement> x, IGrouping<string, TElement> y)
        {
            return x.Key == y.Key;
        }

        public int GetHashCode(IGrouping<string, TElement> groping)
        {
            if (ReferenceEquals(groping, null))
            {
                return 0;
            }

            return groping.Key.GetHashCode();
        }
    }
}
