// A small stand-in for DynamicDataDisplay's ObservableDataSource, with only the members
// ChargeMaster calls.
using System;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public class ObservableDataSource<T>
    {
        private readonly ObservableCollection<T> collection = new ObservableCollection<T>();

        public ObservableCollection<T> Collection
        {
            get { return collection; }
        }

        /// <summary>
        /// Adds the item on the given dispatcher's thread, so graphs watching the collection are
        /// redrawn there.
        /// </summary>
        public void AppendAsync(Dispatcher dispatcher, T item)
        {
            dispatcher.BeginInvoke(new Action<T>(collection.Add), item);
        }
    }
}
