using System;
using System.Collections.Generic;

namespace IS.DaldeNia.Platform.Common
{
    public static class TreeWalker
    {
        /// <summary>
        /// The node and all its descendants, depth first, each parent before its children.
        /// </summary>
        public static IEnumerable<T> Walk<T>(this T root, Func<T, IEnumerable<T>> children)
        {
            yield return root;
            foreach (var child in children(root))
                foreach (var node in Walk(child, children))
                    yield return node;
        }
    }
}
