/*
 * An observable collection tagged with a key, filled once from the given items, so a grouped list
 * can show the key as its header.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DorneVel
{
    /// <typeparam name="T">type of saved objet</typeparam>
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }
        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
                this.Items.Add(item);
        }
    }

}
