/*
 * Central singleton for build identity, version strings, save compatibility, cached hardware and
 * platform facts, and a lazily fetched server record of the latest version and news. Static
 * properties forward to Instance, so a Game object must exist before they are read. Values that
 * are costly or fixed for the session are computed on first read and kept in static or instance
 * fields. The server record is fetched the first time LatestVersion, ServerMessage,
 * ServerMessageTitle or IsUpdateAvailable needs it, and it is then reused.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using System.Reflection;

public class Game : Dalrolin.Unity.Singleton<Game>
{
	public const uint SteamAppID = 0;
	
	public enum Builds
	{
		Debug,
		Test,
		Marketing,
		TechDemo,
		Demo,
		GOGEvaluation,
		Standalone,
		GOG,
		Steam,
		Desura,
		Classification,
	}
	
    [SerializeField]
	[TextArea(2, 4)]
    string version = "QA BUILD - NOT FOR DISTRIBUTION";
    [SerializeField]
	Builds build = Builds.Test;	// this needs to be updated when we make a new build so the game doesn't get confused.
	
	static bool buildDetected = false;
	static bool isRetail = false;
	public static bool IsRetail {
		get {
			if ( !buildDetected ) {
				// Computed once on first read, so calling SetBuild after that leaves IsRetail
				// unchanged.
				isRetail = Build != Builds.Debug && Build != Builds.Test && Build != Builds.Marketing;
				buildDetected = true;
			}
			return isRetail;
		}
	}

	static string customDataPath = null;
	public static string CustomDataPath {
		get {
			if(customDataPath == null) {	// cache this because the filesystem can be super slow
				customDataPath = Path.GetFullPath(Path.Combine(Application.persistentDataPath, "Custom"));
			}
			return customDataPath;
		}
	}

	private static bool altCustomDataPathSet = false;
	private static string altCustomDataPath = null;

	public static string AlternateCustomDataPath {
		get {

			if(!altCustomDataPathSet) {

				// Builds a per-platform folder for custom data under the user's documents folder.
				// On macOS it goes inside a Documents subfolder when one exists there. Other
				// platforms get an empty string, which also skips the folder creation below.
				switch(Application.platform) {
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					altCustomDataPath = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\Zafehouse Diaries 2");
					break;
				case RuntimePlatform.OSXPlayer:
					if(Directory.Exists(Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Documents"))) {
						altCustomDataPath = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Documents/Zafehouse Diaries 2");
					} else {
						altCustomDataPath = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Zafehouse Diaries 2");
					}
					break;
				case RuntimePlatform.LinuxPlayer: //there is no "special folder/documents/my documents desktop programfiles" but the "~/" is exactly what you're looking for.
					altCustomDataPath = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Zafehouse Diaries 2");
					break;
				default:
					altCustomDataPath = string.Empty;
					break;
				}

				// If creation fails, the error is logged but the path is still returned, and the
				// flag below stops the attempt from being repeated.
				try {
					if(!string.IsNullOrEmpty(altCustomDataPath) && !Directory.Exists(altCustomDataPath)) {
						Directory.CreateDirectory(altCustomDataPath);
					}
				} catch (Exception ex) {
					Dalrolin.Unity.Debugging.LogAlways("[GAME] Alt custom data path creation failed (" + altCustomDataPath + "). " + ex.ToString(), Dalrolin.Unity.Debugging.MessageTypes.Error);
				}

				altCustomDataPathSet = true;

			}

			return altCustomDataPath;
			
		}
	}

	public static string Version {
		get {
			return Instance.version;
		}
	}

	public static Builds Build {
		get {
			return Instance.build;
		}
	}
	
	public static void SetBuild(Builds toBuild) {
		Instance.build = toBuild;
	}

	public enum VersionNumberHistory {
		VersionUnknown = 0,
		Version1_0_0 = 1
	}

	[SerializeField]
	List<VersionNumberHistory> saveCompatibleWith;

	public static VersionNumberHistory CurrentVersion { 
		get { 
			return VersionStringToEnum(Version); 
		} 
	}

	/// <summary>
	/// Compares by enum order and is true when versionToCompare is earlier. For example,
	/// (Version1_0_0, VersionUnknown) gives 0 &lt; 1, which is true.
	/// </summary>
	public static bool IsVersionOlderThanVersion(VersionNumberHistory currentVersion, VersionNumberHistory versionToCompare) {
		return (int)versionToCompare < (int)currentVersion;
	}

	/// <summary>
	/// An unknown version is never compatible. An exact string match is compatible. Any other
	/// version is compatible only if it is in the serialized list.
	/// </summary>
	public static bool IsVersionCompatibleWithCurrentVersion(VersionNumberHistory version) {
		if ( version == VersionNumberHistory.VersionUnknown ) {
			return false;
		}

		if ( VersionEnumToString(version) == Version ) {
			return true;
		}
		
		return Instance.saveCompatibleWith.Contains(version);
	}

	/// <summary>
	/// An exact match with Version returns true before the parse result is checked, so an
	/// unparseable string that equals Version still passes.
	/// </summary>
	public static bool IsVersionCompatibleWithCurrentVersion(string version) {
		if( string.IsNullOrEmpty(version) ) {
			return false;
		}

		var versionEnum = VersionStringToEnum(version);

		if ( version == Version ) {
			return true;
		}

		if ( versionEnum == VersionNumberHistory.VersionUnknown ) {
			return false;
		}

		return Instance.saveCompatibleWith.Contains(versionEnum);
	}

	static Dictionary<string, VersionNumberHistory> cachedVersions = new Dictionary<string, VersionNumberHistory>(StringComparer.Ordinal);
	/// <summary>
	/// Every "v" is removed, and the string must split into exactly three dot parts. For example,
	/// "v1.0.0" gives "Version1_0_0", which parses to Version1_0_0. Only successful parses are
	/// cached, so failing strings are parsed again on every call.
	/// </summary>
	public static VersionNumberHistory VersionStringToEnum(string version) {
		if( string.IsNullOrEmpty(version) ) {
			return VersionNumberHistory.VersionUnknown;
		}

		var tempVersionEnum = VersionNumberHistory.VersionUnknown;
		if ( cachedVersions.TryGetValue(version, out tempVersionEnum) ) {
			return tempVersionEnum;
		}

		var parts = version.Replace("v", "").Split('.');
		if( parts.Length != 3 ) {
			return VersionNumberHistory.VersionUnknown;
		}

		try {
			tempVersionEnum = (VersionNumberHistory)System.Enum.Parse(typeof(VersionNumberHistory), string.Format("Version{0}_{1}_{2}", parts[0], parts[1], parts[2]));
			cachedVersions.Add(version, tempVersionEnum);
			return tempVersionEnum;
		} catch {
			return VersionNumberHistory.VersionUnknown;
		}
	}

	public static string VersionEnumToString(VersionNumberHistory version) {
		if ( version == VersionNumberHistory.VersionUnknown ) {
			return "v0.0.0";
		}
		// The reverse of the parse, so Version1_0_0 gives "v1.0.0".
		return version.ToString().Replace("Version", "v").Replace("_", ".");
	}

	string monoVersion = null;
	public static string MonoVersion
	{
		get
		{
			// Reads the display name through reflection on the non-public static Mono.Runtime
			// method. The result stays null off Mono, and the lookup then repeats on every read.
			if ( string.IsNullOrEmpty(Instance.monoVersion) )
			{
				Type type = Type.GetType("Mono.Runtime");
				if ( (object) type != null )
				{
					MethodInfo displayNameMethod = type.GetMethod( "GetDisplayName", BindingFlags.NonPublic | BindingFlags.Static );
					if ( (object) displayNameMethod != null )
					{
						Instance.monoVersion = (string) displayNameMethod.Invoke( null, null );
					}
				}
			}
			return Instance.monoVersion;
		}
	}


	/// <summary>
	/// Unidentified means not yet checked, and Unknown means checked with no match.
	/// </summary>
	public enum GraphicsVendors {
		Unidentified,
		Unknown,
		NVIDIA,
		ATI,
		Intel
	}

	GraphicsVendors graphicsVendor = GraphicsVendors.Unidentified;
	public static GraphicsVendors GraphicsVendor {
		get {
			if ( Instance.graphicsVendor == GraphicsVendors.Unidentified ) {
				// The tests run in order and the first match wins. "ati" is a plain substring test
				// on the lowercased vendor string.
				var vendor = SystemInfo.graphicsDeviceVendor.Trim().ToLower();
				if ( vendor.Contains("intel") ) {
					Instance.graphicsVendor = GraphicsVendors.Intel;
				} else if ( vendor.Contains("nvidia") ) {
					Instance.graphicsVendor = GraphicsVendors.NVIDIA;
				} else if ( vendor.Contains("amd") || vendor.Contains("ati") ) {
					Instance.graphicsVendor = GraphicsVendors.ATI;
				} else {
					Instance.graphicsVendor = GraphicsVendors.Unknown;
				}
			}
			return Instance.graphicsVendor;
		}
	}

	public enum GraphicsAPIs {
		Unidentified,
		Unknown,
		OpenGL,
		Direct3D9,
		Direct3D11
	}
	GraphicsAPIs graphicsAPI = GraphicsAPIs.Unidentified;
	public static GraphicsAPIs GraphicsAPI {
		get {
			if ( Instance.graphicsAPI == GraphicsAPIs.Unidentified ) {
				// Matched against the lowercased device version string, with the same
				// cache-on-first-read scheme as the vendor.
				var api = SystemInfo.graphicsDeviceVersion.ToLower();
				if ( api.Contains("opengl") ) {
					Instance.graphicsAPI = GraphicsAPIs.OpenGL;
				} else if ( api.Contains("direct3d 9") ) {
					Instance.graphicsAPI = GraphicsAPIs.Direct3D9;
				} else if ( api.Contains("direct3d 11") ) {
					Instance.graphicsAPI = GraphicsAPIs.Direct3D11;
				} else {
					Instance.graphicsAPI = GraphicsAPIs.Unknown;
				}
			}
			return Instance.graphicsAPI;
		}
	}

	bool platformSet = false;
	RuntimePlatform platform;
	public static RuntimePlatform Platform {
		get {
			if(!Instance.platformSet) {
				Instance.platform = Application.platform;
				Instance.platformSet = true;
			}
			return Instance.platform;
		}
	}
	public static string LatestVersion {
		get {
			// Store builds report their own Version without contacting the server. Every other
			// build returns the server's version, which is null if the fetch failed or had no
			// version node.
			switch (Build) {
			case Builds.Demo:
			case Builds.GOG:
			case Builds.Desura:
			case Builds.Steam:
				return Version;
			default:
				Instance.CheckWithServer();
				return Instance.updateVersion;
			}			
		}
	}
	
	public static string ServerMessage {
		get {
			Instance.CheckWithServer();
			return Instance.remoteMessage;
		}
	}
	
	public static string ServerMessageTitle {
		get {
			Instance.CheckWithServer();
			return Instance.remoteMessageTitle;
		}
	}
	
	/// <summary>
	/// Has a side effect: the message is saved to PlayerPrefs, so a given message counts as news
	/// only once. An empty or failed fetch gives false.
	/// </summary>
	public static bool IsNewsAvailable() {
		if (string.IsNullOrEmpty(ServerMessage)) {
			return false;
		} else {
			switch (Build) {
			case Builds.TechDemo:
				return false;
			default:
				string lastServerMsg = PlayerPrefs.GetString("LastServerMessage", null);
				if (! string.IsNullOrEmpty(lastServerMsg) && lastServerMsg == ServerMessage) {
					return false;
				}
				PlayerPrefs.SetString("LastServerMessage", ServerMessage);
				PlayerPrefs.Save();
				return true;
			}
		}
	}
	
	/// <summary>
	/// Test and Marketing builds fall through to the default branch. The check is string
	/// inequality, not ordering, so Version "v1.0.0" with server "v1.0.1" gives true, and so would
	/// an older server version.
	/// </summary>
	public static bool IsUpdateAvailable()
	{
		switch (Build)
		{
		case Builds.TechDemo:
		case Builds.Demo:
		case Builds.GOGEvaluation:
		case Builds.GOG:
		case Builds.Steam:
		case Builds.Desura:
		case Builds.Classification:
			return false;
		case Builds.Debug:
		case Builds.Standalone:
		default:
			Instance.CheckWithServer();
			return LatestVersion != null && LatestVersion != Version;
		}
	}

	string updateVersion;
	string remoteMessage;
	string remoteMessageTitle;
	
	bool doneServerCheck = false;
	int serverCheckFailCount = 0;
	/// <summary>
	/// Performs a blocking download and XML parse on the calling thread. Success sets the done
	/// flag. Each exception counts as a failure, and every call retries until three failures have
	/// been counted, after which the check stops.
	/// </summary>
	void CheckWithServer()
	{
		if (doneServerCheck)
			return;

		try {
			System.Net.WebRequest.DefaultWebProxy = null; // fixes Unity webplayer proxy settings retrieval problem; causes the request to take 14s-18s
	
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			// With no resolver, external DTDs and entities in the response are not fetched.
			doc.XmlResolver = null;
			doc.Load("http://updates.example/zafehousediaries2/updates.xml?r=1&v="+Version);
			
			// Get latest version available
			System.Xml.XmlNode node = doc.SelectSingleNode("/application/version");
			if (node != null) {
				updateVersion = node.InnerText;
			}
			
			// Get news message
			node = doc.SelectSingleNode("/application/message");
			// Missing nodes fall back to fixed default text, so the message and title are set on
			// every successful fetch.
			if (node != null) {
				remoteMessage = node.InnerText;
			} else {
				remoteMessage = "No news available";
			}
			
			// Get news message title
			node = doc.SelectSingleNode("/application/message_title");
			if (node != null) {
				remoteMessageTitle = node.InnerText;
			} else {
				remoteMessageTitle = "Latest news";
			}
			
			doneServerCheck = true;
		} catch (Exception) {
			serverCheckFailCount++;
			if ( serverCheckFailCount >= 3 ) {
				doneServerCheck = true;
			}
		}
	}
}
