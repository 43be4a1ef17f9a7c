/*
 * Adds an extension that appends each item of a sequence to an ObservableCollection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WeltaTix.Extensions
{
    public static class ObservableExtensions
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            // Each Add raises its own collection-changed notification.
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
