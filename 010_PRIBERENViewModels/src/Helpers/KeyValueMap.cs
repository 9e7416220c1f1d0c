using System.Collections.Generic;
using System.ComponentModel;

namespace PRIBEREN.ViewModels.Helpers
{
    /// <summary>
    /// A dictionary that a view can bind by key (Map[Key]); setting a value tells the binding.
    /// </summary>
    public class KeyValueMap<TKey, TValue> : Dictionary<TKey, TValue>, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public new TValue this[TKey key]
        {
            get => TryGetValue(key, out var value) ? value : default(TValue);
            set
            {
                base[key] = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(System.Windows.Data.Binding.IndexerName));
            }
        }
    }
}
