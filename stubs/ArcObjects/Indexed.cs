// Plain stand-in helper for ArcObjects' indexed properties (map.Layer[i], row.Value[i], workspace.Datasets[type]).
using System;

namespace ESRI.ArcGIS
{
    /// <summary>
    /// Indexer over given delegates; setting it without a setter throws NotSupportedException.
    /// </summary>
    public sealed class IndexedProperty<TKey, TValue>
    {
        readonly Func<TKey, TValue> get; readonly Action<TKey, TValue> set;
        public IndexedProperty(Func<TKey, TValue> get, Action<TKey, TValue> set = null) { this.get = get; this.set = set; }
        public TValue this[TKey key] { get { return get(key); } set { if (set == null) throw new NotSupportedException(); set(key, value); } }
    }
}
