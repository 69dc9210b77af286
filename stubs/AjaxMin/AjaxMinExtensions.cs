// Stand-in for the AjaxMin package: only the DistinctBy extension the project calls.
using System;
using System.Collections.Generic;

namespace Microsoft.Ajax.Utilities
{
    public static class AjaxMinExtensions
    {
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var vistos = new HashSet<TKey>();
            foreach (var elemento in source)
                if (vistos.Add(keySelector(elemento)))
                    yield return elemento;
        }
    }
}
