using System.Collections.ObjectModel;

namespace WeltaTix.Extensions
{
    public class ReplaceableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Empties the list with one Reset event, fills the inner Items list without raising events,
        /// then raises one Add event per item with its index once the list is complete.
        /// </summary>
        public void ReplaceItems(IEnumerable<T> items)
        {
            Items.Clear();
            OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            foreach (var item in items)
            {
                Items.Add(item);
            }

            foreach (var (item, index) in Items.Select((item, index) => (item, index)))
            {
                OnCollectionChanged(new
                    System.Collections.Specialized.NotifyCollectionChangedEventArgs
                    (
                        System.Collections.Specialized.NotifyCollectionChangedAction.Add,
                        item,
                        index
                    )
                );
            };
        }
    }
}
