using System.Collections.Generic;
using UnityEngine;

namespace ZalnoFen.Serialization {
  /// <summary>
  /// MonoBehaviours with this script basically tell the
  /// world that they can be uniquely identified by their guid.
  ///
  /// Note that it sits on the object holding the reference, and
  /// allows other objects to find it via the static.
  /// </summary>
  [DisallowMultipleComponent]
  [ExecuteInEditMode]
  public class PFUniqueId : MonoBehaviour {
    [SerializeField]
    string guid;

    [SerializeField]
    Component[] serializeThese = new Component[0];

    /// <summary>
    /// Shared by every instance across scenes; entries stay until Disable or ClearDeadIds removes
    /// them.
    /// </summary>
    static Dictionary<string, PFUniqueId> uniqueIds =
        new Dictionary<string, PFUniqueId>();

    /// <summary>
    /// All unique ids presently in the game.
    /// </summary>
    public static System.Collections.Generic.ICollection<PFUniqueId> UniqueIds {
      get {
        return uniqueIds.Values;
      }
    }

    /// <summary>
    /// Cleans out the lookup table of NULL unique ids.  Do this before recording!
    /// </summary>
    public static void ClearDeadIds() {
      // Keys are copied first because removing from a Dictionary while enumerating it throws.
      var keys = new List<string>(uniqueIds.Keys);
      foreach (var s in keys) {
        // Unity's overloaded == reports destroyed objects as null, which is how dead entries are
        // found.
        if (uniqueIds[s] == null) {
          uniqueIds.Remove(s);
        }
      }
    }

    /// <summary>
    /// Retrieves the GUID of this unique object.
    /// </summary>
    public string Guid {
      get {
        return guid;
      }
    }
    bool initialized;

    protected virtual void Awake() {
      Initialize();
    }

    protected virtual void OnDestroy() {
      Disable();
    }

    void Disable() {
      if (initialized) {
        initialized = false;
        // Only the registered holder of the guid removes it; a duplicate leaves the entry alone.
        PFUniqueId registered;
        if (uniqueIds.TryGetValue(this.guid, out registered) && registered == this)
          uniqueIds.Remove(this.guid);
      }
    }

    /// <summary>
    /// Repeat calls return early, so PFPrefabSerializer.Awake and this Awake can both call it and
    /// only the first registers.
    /// </summary>
    public void Initialize() {
      if (initialized)
        return;
      GenerateGuidAndCollectComponents();

      // The first object registered under a guid keeps it
      if (!uniqueIds.ContainsKey(guid)) {
        uniqueIds.Add(guid, this);
      }
      initialized = true;
    }

    public string GetTag(object o) {
      return GetTag(o.GetType());
    }

    public string GetTag(System.Type type) {
      // e.g. guid "abc" and a Transform give "abc:UnityEngine.Transform".
      return guid + ":" + type;
    }

    string GetIdString(string filename, object o) {
      return filename + "?tag=" + this.GetTag(o);
    }

    public void GenerateGuidAndCollectComponents(bool collect = false) {
      if (string.IsNullOrEmpty(guid)) {
        guid = System.Guid.NewGuid().ToString();
      }
      if (collect) {
        serializeThese = System.Array.FindAll(GetComponents<Component>(), c => CanSerialize(c.GetType()));
      }
    }

    bool CanSerialize(System.Type type) {
      return false;
    }
  }
}
