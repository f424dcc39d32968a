/*
 * Copies any sequence into a new ObservableCollection, keeping the order of its items.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RalriNia.Controller.Extensions
{
    public static class EnumerableExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }            
    }
}
