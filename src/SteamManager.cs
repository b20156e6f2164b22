using System;
using System.Text;
using Steamworks;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using ZalnoFen;
using ZalnoFen.Serialization;
using ZalnoFen.Social.Steam;

/// <summary>
/// One persistent object owns Steam startup, the per-frame callback pump, shutdown and the per-user
/// save path.
/// </summary>
[DisallowMultipleComponent]
class SteamManager:MonoBehaviour
{
	[SerializeField] SaveDepot saveDepot;

	private static SteamManager s_instance;
	public static SteamManager Instance
	{
		get
		{
			// AddComponent runs Awake at once, which registers the new instance.
			return s_instance ?? new GameObject("SteamManager").AddComponent<SteamManager>();
		}
	}

	public static bool Initialized {
		get {
			// Reading this creates the manager if none exists.
			return Instance.m_bInitialized;
		}
	}

	static bool s_EverInialized;

	bool m_bInitialized = false;

	SteamAPIWarningMessageHook_t m_SteamAPIWarningMessageHook;

	static void SteamAPIDebugTextHook(int nSeverity, StringBuilder pchDebugText) {
		Debug.LogWarning(pchDebugText);
	}

	void Awake() {
		// A second copy destroys itself so only the first holds the Steam session.
		if(s_instance != null) {
			Destroy(gameObject);
			return;
		}
		s_instance = this;

		// This flag is set only after a successful Init and never cleared, so a replacement
		// manager throws here.
		if(s_EverInialized) {
			throw new System.Exception("Tried to Initialize the SteamAPI twice in one session!");
		}

		// Kept across scene loads so shutdown happens in OnDestroy when the app exits.
		DontDestroyOnLoad(gameObject);

		// These checks only log, and startup carries on.
		if (!Packsize.Test())
		{
			Debug.LogError("[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this);
		}

		if (!DllCheck.Test()) {
			Debug.LogError("[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this);
		}
		try {
			// If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the
			// Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.
			
			// Once you get a Steam AppID assigned by Valve, you need to replace AppId_t.Invalid with it and
			// remove steam_appid.txt from the game depot. eg: "(AppId_t)480" or "new AppId_t(480)".
			// See the Valve documentation for more information: https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
			if (SteamAPI.RestartAppIfNecessary(AppId_t.Invalid)) {
				Application.Quit();
				return;
			}
		}
		catch (DllNotFoundException e) { // We catch this exception here, as it will be the first occurrence of it.
			Debug.LogError("[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this);

			Application.Quit();
			return;
		}

		// Initializes the Steamworks API.
		// If this returns false then this indicates one of the following conditions:
		// [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
		// [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a steam_appid.txt in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the steam_appid.txt file.
		// [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
		// [*] Ensure that you own a license for the App ID on the currently active Steam account. Your game must show up in your Steam library.
		// [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
		// Valve's documentation for this is located here:
		// https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
		m_bInitialized = SteamAPI.Init();
		if (!m_bInitialized) {
			Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.", this);

			// After a failed Init the save depot is never initialized, and OnEnable and Update do
			// nothing.
			return;
		}

		s_EverInialized = true;
		Social.Active = new ZalnoFen.Social.Steam.SteamPlatform();
		Debug.Log(Social.Active.localUser.userName);
		Social.Active.LoadAchievementDescriptions((desc)=>{
		});
	// Saves go in a folder per Steam account, so accounts on one machine never share saves.
	var steamId = SteamUser.GetSteamID().ToString();
		var saveDepotPath = ZalnoFenUtils.PathCombine(Application.persistentDataPath, steamId);
		//Override persistent data on macOS
		if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
		{
			// On macOS saves go under Library/Application Support in the home folder, in a folder
			// named from the lowercased product name.
			saveDepotPath = ZalnoFenUtils.PathCombine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Library", "Application Support", $"io.calnozo.game.{Application.productName.ToLower()}", steamId);
		}
		// saveDepot must be assigned in the inspector.
		saveDepot.Initialize(saveDepotPath);
		Debug.LogFormat("Steam initialied with AppID: {0} userId: {1}", SteamUtils.GetAppID(),steamId);
	}

	// This should only ever get called on first load and after Steam is shutdown.
	void OnEnable() {
		// Awake runs first, so s_instance is normally already set.
		if (s_instance == null) {
			s_instance = this;
		}

		if (!m_bInitialized) {
			return;
		}

		// The delegate is kept in a field so the garbage collector cannot free it while native
		// code still calls it.
		if (m_SteamAPIWarningMessageHook == null) {
			// Set up our callback to recieve warning messages from Steam.
			// You must launch with "-debug_steamapi" in the launch args to receive warnings.
			m_SteamAPIWarningMessageHook = new SteamAPIWarningMessageHook_t(SteamAPIDebugTextHook);
			SteamClient.SetWarningMessageHook(m_SteamAPIWarningMessageHook);
		}
	}

	// OnApplicationQuit gets called too early to shutdown the SteamAPI.
	// Because the SteamManager should be persistent and never disabled or destroyed we can shutdown the SteamAPI here.
	// Thus it is not recommended to perform any Steamworks work in other OnDestroy functions as the order of execution can not be garenteed upon Shutdown. Prefer OnDisable().
	void OnDestroy() {
		// Duplicates destroyed in Awake leave here without shutting down the shared session.
		if (s_instance != this) {
			return;
		}

		s_instance = null;

		if (!m_bInitialized) {
			return;
		}

		SteamAPI.Shutdown();
	}

	void Update() {
		if (!m_bInitialized) {
			return;
		}

		// Run Steam client callbacks
		SteamAPI.RunCallbacks();
	}
}
