/*
 * Unity component that exposes Android device information through Java classes and caches some of
 * it in static fields. GetInstance(int) creates the GameObject once, sends the build target to
 * Java and reads the OS version. The parameterless GetInstance only returns that instance, which
 * is null before the first creation or after Clear. Locale stays unset until Initialize runs. Most
 * instance methods call through nativeInstance.
 */
using UnityEngine;

public class NativeSystemInfo : MonoBehaviour {

	private static NativeSystemInfo Instance = null;

	public static string Locale { get; private set; }

	static string _DocumentsPath = string.Empty;

	static string _CachesPath = string.Empty;

	static string _DeviceOs = string.Empty;

	static string _UuId = string.Empty;

	private NativeSystemInfo()
	{
		nativeInstance = new AndroidJavaObject("jp.co.torteza.ea.SystemInfo");
		nativeInstance.Call("Init");         // Javaオブジェクトからメソッド呼び出し,正常な処理
	}

	private AndroidJavaObject nativeInstance;

	public static string DocumentsPath {
		get{ return _DocumentsPath; }
	}

	public static string Caches {
		get{ return _CachesPath; }
	}

	public static string DeviceOs {
		get{ return _DeviceOs; }
	}
	
	public static double DeviceOsValue {
		get
		{
			double value = 0.0;
			// _DeviceOs is filled only by GetInstance(int), so before that call this returns 0.
			if( string.IsNullOrEmpty( _DeviceOs ) == false )
			{
				// Parses the first three characters, or all if shorter: "4.4.2" gives 4.4, "12.0"
				// gives 12, "10" gives 10. Unparsable text gives 0.
				int lastIndex = _DeviceOs.Length >= 3 ? 3 : _DeviceOs.Length;
				string buf = _DeviceOs.Substring( 0, lastIndex );
				if( double.TryParse( buf, out value ) )
				{
					return value;
				}
				else
				{
					return 0.0;
				}
			}
			else
			{
				return value;
			}
		}
	}

	/// <summary>
	/// インスタンスを取得する
	/// </summary>
	public static NativeSystemInfo GetInstance()
	{	
		return Instance; 
	}

	public static void Clear()
	{
		// Only the instance reference is reset; cached static strings such as _DeviceOs and _UuId
		// keep their values.
		if (Instance != null)
		{
			Destroy(Instance.gameObject);
			Instance = null;
		}
	}

	public static NativeSystemInfo GetInstance( int buildTarget )
	{
		if (Instance == null)
		{
			Instance = (new GameObject("NativeSystemInfo")).AddComponent<NativeSystemInfo>();
			SetBuildTarget( buildTarget );
			AndroidJavaClass cls = new AndroidJavaClass("jp.co.torteza.util.PhoneInfo");
			_DeviceOs = cls.CallStatic<string>("getNativeOsVersion");
		}
		return Instance;
	}

	/// <summary>
	/// iOSのテスト用ゲームサーバドメインを設定する
	/// (テスト用)
	/// </summary>
	public void SetDebugGameDomain(string domain)
	{
		if( nativeInstance != null)
		{
			// Does nothing when no Java object exists.
			nativeInstance.CallStatic("SetDebugDomain",domain);
		}
	}

	/// <summary>
	/// バッジカウントを設定する
	/// </summary>
	public static void SetBadgeNumber(int number)
	{
	}
	
	/// <summary>
	/// バッジカウントを取得する
	/// </summary>
	public static int GetBadgeNumber()
	{
		return 0;
	}

	public string GetUUID()
	{
		// Fetched once and then kept in a static field, so the value survives Clear and later
		// instances.
		if (string.IsNullOrEmpty(_UuId))
		{
			_UuId = nativeInstance.Call<string>("GetUUID");
		}
		
		return _UuId;
	}

	public void Initialize()
	{
		AndroidJavaClass cls = new AndroidJavaClass("jp.co.torteza.util.PhoneInfo");
		Locale = cls.CallStatic<string>("getNativeLocale");
	}
	
	// Activity に finish 命令を出すか否か
	public void SetFinishActivityOnPause( bool flag )
	{
		// Replaces nativeInstance with a new Java object on every call, so later calls go to this
		// new object.
		nativeInstance = new AndroidJavaObject("jp.co.torteza.ea.SystemInfo");
		nativeInstance.Call( flag ? "setFinishActivityOnPause" : "setNotFinishActivityOnPause" );         // Javaオブジェクトからメソッド呼び出し,正常な処理
	}
	
	public double GetFreeStorageSize( string path )
	{
		return nativeInstance.Call<double>("getFreeStorageSize",path);
	}

	public const double LIMIT_FREE_STORAGE_SIZE = 200 ;

	public bool IsLowerLimitFreeStorage( string path )
	{
		// The comparison is strict: a free size of exactly 200 does not count as low.
		return GetFreeStorageSize(path) < LIMIT_FREE_STORAGE_SIZE;
	}

	public string GetDataDirectory()
	{
		return nativeInstance.Call<string>("getDataDirectory");
	}

	public string GetAndroidDataPath()
	{
		// Calls the same Java method as GetDataDirectory.
		return nativeInstance.Call<string>("getDataDirectory");
	}	

	public bool SaveHardwareAcceleration( bool enabled )
	{
		return nativeInstance.CallStatic<bool>( "saveHardwareAcceleration", enabled );
	}

	public bool IsEnabledHardwareAcceleration()
	{
		return nativeInstance.CallStatic<bool>( "isEnabledHardwareAcceleration" );
	}

	public string GetDocumentsPathForiOS()
	{
		return null;
	}

	public string GetCachesPathForiOS()
	{
		return null;
	}

	public static void SetBuildTarget( int target )
	{
		// Does nothing before an instance exists; GetInstance(int) calls this right after creating
		// one.
		if (Instance != null)
		{
			// Creates the Java object if the instance does not have one yet, so the static call
			// below has a target.
			if (Instance.nativeInstance == null) {
				Instance.nativeInstance = new AndroidJavaObject("jp.co.torteza.ea.SystemInfo");
			}

			Instance.nativeInstance.CallStatic("SetBuildTarget", target.ToString());

		}
	}
	
	public int CompareDeviceVersion( string version )
	{
		// System.Version needs two to four numeric parts, so a single number such as "10" gets
		// ".0"; empty or suffixed strings throw.
		System.Version currentDevice = new System.Version( DeviceOs.Contains(".") ? DeviceOs : DeviceOs + ".0" );
		System.Version compareVersion = new System.Version( version );
		// Negative means the device is older. For a device "4.4" against "4.4.2", Version(4,4) has
		// an undefined build (-1), which sorts below 2, so the result is negative.
		return currentDevice.CompareTo( compareVersion );
	}

	public void ImageSaveToViewer(string fileName)
	{
	}
}
