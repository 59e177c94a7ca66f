/*
 * Ordered list of key and volume pairs that keeps insertion order and accepts duplicate keys.
 */
using System.Collections.Generic;
using Brarevan.Collections;

namespace Velnonex.Ordering {
  public class PositionAndVolumeList {
    List<Pair<string, int>> _data;

    public PositionAndVolumeList() {
      _data = new List<Pair<string, int>>();
    }

    public void Add(string key, int vol) {
      _data.Add(new Pair<string, int>(key, vol));
    }

    public int Count {
      get {
        return _data.Count;
      }
    }

    public string KeyAt(int index) {
      return _data[index].first;
    }

    public int VolumeAt(int index) {
      return _data[index].second;
    }

    /// <summary>
    /// Linear search that returns the first matching key's volume; a missing key returns 0, the
    /// same as a stored zero.
    /// </summary>
    public int Find(string key) {
      foreach (Pair<string, int> p in _data) {
        if (p.first == key)
          return p.second;
      }
      return 0;
    }

    /// <summary>
    /// Each pair is copied into a new Pair, so adding to the clone leaves this list unchanged.
    /// </summary>
    public PositionAndVolumeList Clone() {
      PositionAndVolumeList ret = new PositionAndVolumeList();
      foreach (Pair<string, int> p in _data)
        ret._data.Add(new Pair<string, int>(p.first, p.second));

      return ret;
    }
  }
}
