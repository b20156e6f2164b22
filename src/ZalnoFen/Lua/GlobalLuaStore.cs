/*
 * Keeps a single Lua prime table as a typed key-value store that other objects reach through the
 * static Instance. Init, called from Awake rather than Start, registers the first store as the
 * shared instance, destroys the GameObject of any later one, and then creates the table. The typed
 * getters return null when a key holds nil, and the overloads with a default substitute it.
 * Numbers are stored as Lua doubles and converted on the way out.
 */
using MoonSharp.Interpreter;
using System.Linq;
using UnityEngine;

namespace ZalnoFen.Lua {

/// <summary>
/// Generic store for Lua global variables - allows other objects to access and modify variables at runtime.
/// </summary>
public class GlobalLuaStore : Fungus.LuaStore {

  /// <summary>
  /// Null when the registered instance is some other LuaStore type.
  /// </summary>
  public static GlobalLuaStore Instance { get { return instance as GlobalLuaStore; } }
  public virtual void Clear()
  {
    if (this.primeTable != null)
    {
      this.primeTable.Clear();
    }
  }

  public virtual bool HasKey(string key)
  {
    // Scans every key and matches only string-typed keys, so the cost grows with table size.
    return this.PrimeTable.Keys.Any(tableKey => tableKey.Type == DataType.String && tableKey.String == key);
  }

  public virtual void SetBool(string key, bool value)
  {
    this.PrimeTable.Set(key, DynValue.NewBoolean(value));
  }

  public virtual bool? GetBool(string key)
  {
    var value = this.PrimeTable.Get(key);
    if (value == DynValue.Nil)
    {
      return null;
    }

    return value.CastToBool();
  }

  public virtual bool GetBool(string key, bool def)
  {
    var result = GetBool(key);
    if (result == null)
    {
      return def;
    }

    return (bool)result;
  }

  public virtual void SetInt(string key, int value)
  {
    this.PrimeTable.Set(key, DynValue.NewNumber(value));
  }

  public virtual int? GetInt(string key)
  {
    var value = this.PrimeTable.Get(key);
    if (value == DynValue.Nil)
    {
      return null;
    }
    var numResult = value.CastToNumber();
    if (!numResult.HasValue)
    {
      return null;
    }

    // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 gives 2 and 3.7
    // gives 4. Values outside the int range throw OverflowException.
    return System.Convert.ToInt32(numResult.Value);
  }

  public virtual int GetInt(string key, int def)
  {
    var result = GetInt(key);
    if (result == null)
    {
      return def;
    }

    return (int)result;
  }

  public virtual void SetString(string key, string value)
  {
    this.PrimeTable.Set(key, DynValue.NewString(value));
  }

  public virtual string GetString(string key)
  {
    var value = this.PrimeTable.Get(key);
    if (value == DynValue.Nil)
    {
      return null;
    }

    return value.CastToString();
  }

  public virtual string GetString(string key, string def)
  {
    var value = this.PrimeTable.Get(key);
    if (value == DynValue.Nil)
    {
      return def;
    }

    return value.CastToString();
  }

  public virtual void SetFloat(string key, float value)
  {
    this.PrimeTable.Set(key, DynValue.NewNumber(value));
  }

  public virtual float? GetFloat(string key)
  {
    var value = this.PrimeTable.Get(key);
    if (value == DynValue.Nil)
    {
      return null;
    }

    double? doubleResult = value.CastToNumber();
    if (!doubleResult.HasValue)
    {
      return null;
    }
    return System.Convert.ToSingle(doubleResult.Value);
  }

  public virtual float GetFloat(string key, float def)
  {
    var result = GetFloat(key);
    if (result == null)
    {
      return def;
    }

    return (float)result;
  }

  #region Private members

  protected virtual void Awake() {
    Init();
  }

  /// <summary>
  /// Overrides the base Start with no body, so initialisation happens only through Awake.
  /// </summary>
  protected override void Start() {
    // do nothing
  }

  protected override bool Init() {
    if (initialized) {
      return true;
    }

    // A later store logs an error, destroys its whole GameObject along with anything else on it,
    // and makes Init return false.
    if (Fungus.LuaStore.instance == null) {
      Fungus.LuaStore.instance = this;
    } else if (Fungus.LuaStore.instance != this) {
      Debug.LogError("Douplicate GlobalLuaStore found; this is definitely a bad thing!");
      Destroy(gameObject);
      return false;
    }

    // Created only after the instance check passes, so a rejected duplicate never gets a table.
    primeTable = DynValue.NewPrimeTable().Table;
    initialized = true;
    return true;
  }

  protected virtual void OnDestroy() {
  }

  #endregion

}

}
