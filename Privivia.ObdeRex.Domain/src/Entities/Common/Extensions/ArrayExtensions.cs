/*
 * Appends to arrays by building new ones; a null source counts as empty and null items are
 * dropped. Add returns the source itself when the item is null and a new array otherwise, while
 * AddRange always returns a new array.
 */
using System.Collections.Generic;
using System.Linq;

namespace Privivia.ObdeRex.Domain.Entities.Common.Extensions;

public static class ArrayExtensions
{
    #region Public Methods

    public static T[] Add<T>(this T[] source, T item)
    {
        source ??= [];

        return item == null 
            ? source 
            : source.Concat([item]).ToArray();
    }

    public static T[] AddRange<T>(this T[] source, IEnumerable<T> items)
    {
        source ??= [];
        items ??= [];

        items = items.Where(x => x != null);
        var list = source.Concat(items);

        return list.ToArray();
    }

    #endregion Public Methods
}
