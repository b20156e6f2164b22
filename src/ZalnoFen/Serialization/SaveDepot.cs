/*
 * Keeps the game's saved state in three ES3File stores (transient, persistent and system) plus a
 * separate set of read-text ids. Initialize or Load must run first: it opens every store from file
 * names built by GetFullFilename, and until then the store fields are null. Callers read and write
 * through Get, Set, Has and Delete, chosen by StorageLocation, or through their per-location
 * shorthands. These only touch the in-memory ES3File. Nothing reaches disk until Save,
 * SavePersistent or SaveSystem calls Sync. Save also stores scene, description and time metadata,
 * the read-text ids and a preview screenshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using NaughtyAttributes;
using NorlaNia;
using ZalnoFen.Social.Steam;
using Steamworks;
using UnityEngine.Events;

namespace ZalnoFen.Serialization {
  /// <summary>
  /// This class handles writing to/from disk to save the game.  It needs to be attached
  /// to a GameObject in the scene.
  /// </summary>
  [ExecuteInEditMode]
  public class SaveDepot : MonoBehaviour {
    /// <summary>
    /// When true, every Get, Set, Has and Delete logs its location, key and values, which helps
    /// trace which store a key really lives in.
    /// </summary>
    [SerializeField]
    bool debugLogAccess = false;

    /// <summary>
    /// Short names only: GetFullFilename adds the ".pts" extension and the save folder, so
    /// "LG_Transient" becomes LG_Transient.pts inside FullPathToSaves.
    /// </summary>
    public const string TransientFileName = "LG_Transient";
    public const string PersistentFileName = "LG_Persistent";
    public const string SystemFileName = "LG_System";
    /// <summary>
    /// The preview image is written with a "png" extension instead of ".pts".
    /// </summary>
    public const string ScreenshotFileName = "LG_Preview";

    // Short names of the game parameters and read text files
    public const string GameParamFilename = "gamesettings";
    /// <summary>
    /// Opened as its own ES3File by Load and SaveReadTextIfNeeded, separate from the three main
    /// stores.
    /// </summary>
    public const string ReadTextFilename = "readtext";

    /// <summary>
    /// KnownSavesKey lives in the persistent store and WrittenIdsKey in the readtext file. The
    /// other three are written into the transient store by Save.
    /// </summary>
    private const string KnownSavesKey = "ZALNOFEN_knownsaves";
    private const string SaveTimeKey = "ZALNOFEN_savetime";
    private const string DescriptionKey = "ZALNOFEN_description";
    private const string ScenePathKey = "ZALNOFEN_scene_path";
    private const string WrittenIdsKey = "ZALNOFEN_written_ids";

    private static SaveDepot instance;
    /// <summary>
    /// Returns the instance registered in Awake. Failing that, it searches the scene on every
    /// access without storing the result, and it yields null if no SaveDepot exists.
    /// </summary>
    public static SaveDepot Instance {
      get {
        if (instance != null) {
          return instance;
        }
        return SaveDepot.FindObjectOfType<SaveDepot>();
      }

      private set {
        instance = value;
      }
    }

    /// <summary>
    /// NONE has no backing file, so GetFileForLocation throws for it and for any other unlisted
    /// value.
    /// </summary>
    public enum StorageLocation {
      NONE,
      Persistent,
      System,
      Transient,
    };

    /// <summary>
    /// Set only inside Save, after its early refusals have passed.
    /// </summary>
    [ShowNativeProperty]
    public bool IsSaving { get; private set; }

    /// <summary>
    /// While true, Save, SavePersistent and SaveSystem log a warning and write nothing.
    /// </summary>
    [ShowNativeProperty]
    public bool IsLoading { get; private set; }

    /// <summary>
    /// Null or empty leaves file names bare, with no folder. Initialize sets it only in a built
    /// player.
    /// </summary>
    public string FullPathToSaves { get; set; }

    // Marks whether or not we are initialized (for loading)
    [ShowNativeProperty]
    public bool Initialized {
      get { return persistentFile != null; }
      set { /* nop, just so we can see it in the inspector */ }
    }

    // Marks whether the transient file has been created
    [ShowNativeProperty]
    public bool HasTransientFile {
      // Reports that Load or ClearTransient has created the ES3File object, not that the file
      // exists on disk.
      get { return transientFile != null; }
    }

    [ShowNativeProperty]
    public bool HasPersistentFile {
      get { return persistentFile != null; }
    }

    List<string> knownSaves;

    /// <summary>
    /// In-memory copy of every read-text id. readTextDirty marks additions not yet written, so Save
    /// rewrites the readtext file only when a new id was marked.
    /// </summary>
    HashSet<string> readTextIds = new HashSet<string>();
    bool readTextDirty = false;

    bool initialized;

    protected virtual void Awake() {
      Instance = this;
    }

    protected virtual void OnDestroy() {
      // Clears the static only when it still points at this object, so destroying a second
      // SaveDepot leaves the registered one in place.
      if (Instance == this) {
        Instance = null;
      }
    }

    ES3File transientFile;
    ES3File persistentFile;
    ES3File systemFile;

    /// <summary>
    /// Call this ONLY for in-editor debugging!!!
    /// </summary>
    public void DebugForceInitialize() {
      Debug.LogWarning("This is debug initialization; here be dragons!!!");

      Instance = this;
      Load();
      Initialized = true;
    }

    // Initializes the save depot (sets the base path outside the editor
    // and sets us up to store things).
    public void Initialize(string basepath = null) {
      Debug.Log("SaveDepot#Initialize!");

      // A second call returns at once and keeps the first call's base path and open files.
      if (Initialized) {
        Debug.LogWarning("Attempted to initialize SaveDepot twice; failing!");
        return;
      }

      // In the editor FullPathToSaves keeps whatever value it already had, so the files usually
      // resolve as bare names.
      if (!Application.isEditor) {
        Debug.Log("Initializing SaveDepot with basePath: " + basepath);
        FullPathToSaves = basepath;
      } else {
        Debug.Log("Won't set basepath in editor: " + basepath);
      }
      Instance = this;
      // Must follow the FullPathToSaves assignment, because Load builds every file name from it.
      Load();
      Initialized = true;
    }

    public bool TextWasRead(string identifier) {
      // Consults only the in-memory set, so ids marked since the last Save already count as read.
      return readTextIds.Contains(identifier);
    }

    public void MarkTextAsRead(string identifier) {
      // Marking an id twice leaves the dirty flag alone and causes no extra write.
      if (!readTextIds.Contains(identifier)) {
        readTextIds.Add(identifier);
        readTextDirty = true;
      }
    }

    public void ClearTransient() {
      var path = transientFile.settings.FullPath;
      // Deletes the file on disk, then opens a fresh, empty store at the same name. It requires
      // Load to have run, because it reads transientFile.settings.
      ES3.DeleteFile(transientFile.settings);
      transientFile = new ES3File(GetFullFilename(TransientFileName));
    }

    public void ClearPersistent() {
      var path = persistentFile.settings.FullPath;
      ES3.DeleteFile(persistentFile.settings);
      persistentFile = new ES3File(GetFullFilename(PersistentFileName));
    }

    /// <summary>
    /// This function will warmup the save depot, which opens the ES3 files for
    /// the transient, persistent and system data.  Call this as early as possible.
    /// </summary>
    public bool Load() {
      // Each call replaces the store objects, so any Set not yet synced to the previous objects is
      // lost.
      transientFile = new ES3File(GetFullFilename(TransientFileName));
      persistentFile = new ES3File(GetFullFilename(PersistentFileName));
      systemFile = new ES3File(GetFullFilename(SystemFileName));
      // A missing readtext file or key yields the empty default list, so the set starts empty.
      readTextIds = new HashSet<string>(new ES3File(GetFullFilename(ReadTextFilename)).Load(WrittenIdsKey, new List<string>()));

      Debug.Log("SaveDepot Load complete!");
      return true;
    }

    /// <summary>
    /// Saves the persistent state (what the player has done in the game, like which levels they
    /// have completed, and which Easter eggs they have unlocked).
    /// </summary>
    public void SavePersistent() {
      if (IsLoading) {
        Debug.LogWarning("Refusing to save the persistent data during load!!");
        return;
      }
      // Writes only the persistent store. Transient, system and read-text data wait for their own
      // sync.
      persistentFile.Sync();
    }

    public void SaveSystem() {
      if (IsLoading) {
        Debug.LogWarning("Refusing to save the system data during load!!");
        return;
      }
      systemFile.Sync();
    }

    /// <summary>
    /// Saves the transient state (the state of the current game) together with the
    /// persistent and system state, located where you told the SaveDepot to save stuff
    /// in Initialize.
    ///
    /// The current scene name, description and save time are written to the transient
    /// file, then the screenshot is written next to it (or deleted if none is given).
    /// </summary>
    public void Save(string description = "", Texture2D screenshot = null) {
      if (IsLoading) {
        Debug.LogWarning("Refusing to save the game during load!!");
        return;
      }

      // Saving is refused inside a game or the trolly. Otherwise the scene's name is recorded so
      // GetScenePath can return it after loading.
      if (GameScene.Instance) {
        if (NorlaNiaGameScene.Instance.IsGame) {
          Debug.LogError("You CANNOT save within a game!!!");
          return;
        }
        if (NorlaNiaGameScene.Instance.IsTrolly) {
          Debug.LogError("You CANNOT save within the trolly!!!");
          return;
        }

        transientFile.Save(ScenePathKey, GameScene.Instance.gameObject.scene.name);
      } else {
        // With no GameScene, the old key is removed so GetScenePath returns null for this save.
        Debug.LogWarning("No scene name found; clearing ScenePath key!");
        transientFile.DeleteKey(ScenePathKey);
      }

      IsSaving = true;

      // An empty or null description removes the key, so GetDescription returns null rather than
      // "".
      if (!string.IsNullOrEmpty(description)) {
        transientFile.Save(DescriptionKey, description);
      } else {
        transientFile.DeleteKey(DescriptionKey);
      }

      transientFile.Save(SaveTimeKey, DateTime.UtcNow);

      // The metadata is saved into the store first, so it reaches disk in this same sync together
      // with the rest of the transient state.
      transientFile.Sync();

      persistentFile.Sync();

      systemFile.Sync();

      SaveReadTextIfNeeded();

      // The preview always uses the fixed name LG_Preview.png. Without a screenshot, any older
      // preview is deleted, so HasScreenshot(ScreenshotFileName) then reports false.
      if (screenshot) {
        ES3.SaveImage(screenshot, GetFullFilename(ScreenshotFileName, "png"));
      } else {
        ES3.DeleteFile(GetFullFilename(ScreenshotFileName, "png"));
      }
      Debug.Log("SaveDepot.Save complete!");

      IsSaving = false;
    }

    public string GetDescription() {
      // Returns null when the key is missing.
      return transientFile.Load<string>(DescriptionKey, null);
    }

    public DateTime? GetSaveTimeUtc() {
      // DateTime is a value type, so the existence check is what lets a never-saved store return
      // null instead of a default date.
      if (!transientFile.KeyExists(SaveTimeKey)) {
        return null;
      }
      return transientFile.Load<DateTime>(SaveTimeKey);
    }

    public string GetScenePath() {
      return transientFile.Load<string>(ScenePathKey, null);
    }

    public bool HasScreenshot(string saveName) {
      // saveName is a short name such as ScreenshotFileName; the "png" extension and save folder
      // are added here.
      return ES3.FileExists(GetFullFilename(saveName, "png"));
    }

    public Texture2D LoadScreenshot(string saveName) {
      if (!HasScreenshot(saveName)) {
        return null;
      }
      return ES3.LoadImage(GetFullFilename(saveName, "png"));
    }

    public Sprite LoadScreenshotAsSprite(string saveName) {
      var tex = LoadScreenshot(saveName);
      if (!tex) {
        return null;
      }

      // Uses the whole texture with a centred pivot at 100 pixels per unit; a 1920×1080 image
      // becomes a sprite 19.2 by 10.8 units.
      var rect = new Rect(0, 0, tex.width, tex.height);
      return Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f), 100.0f);
    }

    private ES3File GetFileForLocation(StorageLocation location) {
      switch (location) {
      case StorageLocation.Persistent:
        return persistentFile;
      case StorageLocation.System:
        return systemFile;
      case StorageLocation.Transient:
        return transientFile;
      }
      // Reached for NONE or any value not listed above.
      throw new ArgumentException("Unknown storage location " + location, "location");
    }

    // Gets a value stored at the given location, or the supplied default
    public T Get<T>(StorageLocation location, string key, T def = default(T)) {
      // Has runs first, so a missing key returns def and is logged as a default. Has also throws
      // for an unknown location before any load is tried.
      if (!Has(location, key)) {
        if (debugLogAccess) {
          Debug.LogFormat("SaveDepot.Get({0}, {1}, {2}) returning default", location, key, def);
        }
        return def;
      }
      var result = GetFileForLocation(location).Load<T>(key, def);
      if (debugLogAccess) {
        Debug.LogFormat("SaveDepot.Get({0}, {1}, {2}) returning {3}", location, key, def, result);
      }
      return result;
    }

    public void Set<T>(StorageLocation location, string key, T value)  {
      if (debugLogAccess) {
        Debug.LogFormat("SaveDepot.Set({0}, {1}, {2})", location, key, value);
      }
      // Changes only the in-memory store. The value reaches disk at the next Sync of that
      // location.
      GetFileForLocation(location).Save(key, value);
    }

    // Checks whether a value is stored under the key at the given location
    public bool Has(StorageLocation location, string key) {
      var result = GetFileForLocation(location).KeyExists(key);
      if (debugLogAccess) {
        Debug.LogFormat("SaveDepot.Has({0}, {1}) => {2}", location, key, result);
      }
      return result;
    }

    public void Delete(StorageLocation location, string key) {
      if (debugLogAccess) {
        Debug.LogFormat("SaveDepot.Delete({0}, {1})", location, key);
      }
      GetFileForLocation(location).DeleteKey(key);
    }

    // Returns def if it can't find the parameter
    public int GetInt(StorageLocation location, string key, int def) {
      // T is inferred from def, so these typed getters are the generic Get with a fixed type.
      return Get(location, key, def);
    }

    public float GetFloat(StorageLocation location, string key, float def) {
      return Get(location, key, def);
    }

    public bool GetBool(StorageLocation location, string key, bool def) {
      return Get(location, key, def);
    }

    /// <summary>
    /// The transient store is synced only by Save, so transient values set after the last Save stay
    /// in memory.
    /// </summary>
    public T GetTransient<T>(string key, T def = default(T)) => Get(StorageLocation.Transient, key, def);
    public void SetTransient<T>(string key, T value) => Set(StorageLocation.Transient, key, value);
    public bool HasTransient(string key) => Has(StorageLocation.Transient, key);
    public void DeleteTransient(string key) => Delete(StorageLocation.Transient, key);
    public int GetTransientInt(string key, int def) => GetTransient(key, def);
    public float GetTransientFloat(string key, float def) => GetTransient(key, def);
    public bool GetTransientBool(string key, bool def) => GetTransient(key, def);

    public T GetPersistent<T>(string key, T def = default(T)) => Get(StorageLocation.Persistent, key, def);
    public void SetPersistent<T>(string key, T value) => Set(StorageLocation.Persistent, key, value);
    public bool HasPersistent(string key) => Has(StorageLocation.Persistent, key);
    public void DeletePersistent(string key) => Delete(StorageLocation.Persistent, key);
    public int GetPersistentInt(string key, int def) => GetPersistent(key, def);
    public float GetPersistentFloat(string key, float def) => GetPersistent(key, def);
    public bool GetPersistentBool(string key, bool def) => GetPersistent(key, def);

    public T GetSystem<T>(string key, T def = default(T)) => Get(StorageLocation.System, key, def);
    public void SetSystem<T>(string key, T value) => Set(StorageLocation.System, key, value);
    public bool HasSystem(string key) => Has(StorageLocation.System, key);
    public void DeleteSystem(string key) => Delete(StorageLocation.System, key);
    public int GetSystemInt(string key, int def) => GetSystem(key, def);
    public float GetSystemFloat(string key, float def) => GetSystem(key, def);
    public bool GetSystemBool(string key, bool def) => GetSystem(key, def);

    [Obsolete]
    public T GetGameParameter<T>(string key, T def = default(T)) => GetPersistent(key, def);
    [Obsolete]
    public void SetGameParameter<T>(string key, T value) => SetPersistent(key, value);
    [Obsolete]
    public int GetGameParameterInt(string key, int def) => GetPersistent(key, def);
    [Obsolete]
    public float GetGameParameterFloat(string key, float def) => GetPersistent(key, def);
    [Obsolete]
    public bool GetGameParameterBool(string key, bool def) => GetPersistent(key, def);

    private string GetFullFilename(string shortName, string extension = "pts") {
      // For example, FullPathToSaves "/saves" with shortName "LG_System" gives
      // Path.Combine("/saves", "LG_System.pts"); with no path it stays "LG_System.pts".
      var final = shortName + "." + extension;
      if (!string.IsNullOrEmpty(FullPathToSaves)) {
        final = Path.Combine(FullPathToSaves, final);
      }
      return final;
    }

    void WriteKnownSaves() {
      // Stores the list in the persistent store's memory; it reaches disk with the next persistent
      // sync.
      SetPersistent(KnownSavesKey, knownSaves);
    }

    void SaveReadTextIfNeeded() {
      if (!readTextDirty) {
        return;
      }
      // The readtext file is opened fresh and the whole set is written as one list under
      // WrittenIdsKey, replacing the stored list. The flag is cleared only after the sync.
      var readTextFile = new ES3File(GetFullFilename(ReadTextFilename));
      readTextFile.Save(WrittenIdsKey, new List<string>(readTextIds));
      readTextFile.Sync();
      readTextDirty = false;
    }
  }
}
