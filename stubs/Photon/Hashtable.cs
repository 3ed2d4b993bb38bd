// Stand-in for ExitGames.Client.Photon.Hashtable (Photon's client library): the table of custom
// properties, a dictionary whose indexer answers null for a missing key.
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a dictionary whose indexer answers null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int capacity) : base(capacity) { }

        public new object this[object key]
        {
            get { return TryGetValue(key, out var value) ? value : null; }
            set { base[key] = value; }
        }

        public override string ToString() => "{" + string.Join(", ", this.Select(kv => $"({kv.Key?.GetType().Name}){kv.Key}=({kv.Value?.GetType().Name}){kv.Value}")) + "}";
    }
}
