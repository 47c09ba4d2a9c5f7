using UnityEngine;

/// <summary>
/// Android ハードウェアアクセラレータ.
/// </summary>
public class AndroidHal {
	/// <summary>
	/// 設定値キー.
	/// </summary>
	private const	string			KEY_NAME = "HAL_ON";

	/// <summary>
	/// インスタンス.
	/// </summary>
	private static	AndroidHal		instance;
	/// <summary>
	/// ステップ.
	/// </summary>
	private 		int				step;
	/// <summary>
	/// 決定済みフラグ.
	/// </summary>
	private			bool			isDecided;

	/// <summary>
	/// 初期化.
	/// </summary>
	private AndroidHal() {
		isDecided	= false;
		step		= 0;
	}

	/// <summary>
	/// インスタンス.
	/// </summary>
	/// <returns>インスタンス.</returns>
	public static AndroidHal GetInstance() {
		if( instance == null ) instance = new AndroidHal();
		return instance;
	}

	public void On() {
		// The stored value and the native property must agree, so both are written together before
		// saving.
		SyterelPlayerPrefs.SetInt(KEY_NAME, 1);						// 「保存データにオン」
		NativeSystemInfo.GetInstance().SaveHardwareAcceleration(true);			// 実際にプロパティを設定しておかないといけない。
		isDecided	= true;
		SyterelPlayerPrefs.Save();
		// The choice is also handed to the layout through a cookie value of 1 or 0.
		Gui.LayoutManager.GetInstance().PutCookie("sr-hardaccel=1");
	}

	public void Off() {
		SyterelPlayerPrefs.SetInt(KEY_NAME, 0);										// 「保存データにオフ」
		NativeSystemInfo.GetInstance().SaveHardwareAcceleration(false);			// 実際にプロパティを設定しておかないといけない。
		isDecided	= true;
		SyterelPlayerPrefs.Save();
		Gui.LayoutManager.GetInstance().PutCookie("sr-hardaccel=0");
	}

	/// <summary>
	/// Marks the choice as made without storing a key, so the next launch asks again.
	/// </summary>
	public void Nonsupport() {
		isDecided	= true;
	}

	/// <summary>
	/// 起動時チェック.
	/// </summary>
	/// <returns>The first boot.</returns>
	public bool CheckFirstBoot() {
		// With no stored choice, devices at OS 4.4 or higher get acceleration on without asking.
		if( !SyterelPlayerPrefs.HasKey(KEY_NAME) ) {
			// DeviceOs must parse as a System.Version such as "4.4.2" or a single number such as
			// "10"; other text throws from the compare.
			if( !string.IsNullOrEmpty(NativeSystemInfo.DeviceOs) && CompareDeviceVersion("4.4") >= 0 ) {	// Android version 4.4（インストールしなおし直後の初回起動時に行う）
				On();
				return true;
			}
			// The dialog opens only once; later calls return false until On, Off or Nonsupport
			// sets isDecided.
			switch( step ) {
				case 0 :
					NativeDialogBox.OpenDialogHardwareAcceleration();
					step	= 1;
					break;
				case 1 :
					if( isDecided ) return true;
					break;
			}
			return false;
		}

		// A stored choice is applied again only once per run, and the same value is written back.
		switch( step ) {
			case 0 :
				int val	= SyterelPlayerPrefs.GetInt(KEY_NAME, 0);
				if( val == 0 ) {
					Off();
				} else {
					On();
				}
				step	= 1;
				break;
			
			case 1 :
				break;
		}
		return true;
	}

	/// <summary>
	/// オフかオンかを切り替える。
	/// </summary>
	public void Toggle() {
		// Does nothing until a choice has been stored.
		if( !SyterelPlayerPrefs.HasKey(KEY_NAME) ) return;
		int val	= SyterelPlayerPrefs.GetInt(KEY_NAME, 0);
		if( val == 0 ) {
			On();
		} else {
			Off();
		}
	}

	/// <summary>
	/// 簡易バージョン比較
	/// </summary>
	/// <returns>(負:小さい, 0:等しい, 正:大きい)</returns>
	/// <param name="version">比較するバージョン</param>
	private int CompareDeviceVersion(string version)
	{
		// Versionで比較
		// A single number such as "10" gets ".0", since System.Version needs two parts.
		string os = NativeSystemInfo.DeviceOs;
		System.Version deviceOs = new System.Version(os.Contains(".") ? os : os + ".0");
		System.Version inVersion = new System.Version(version);
		
		return deviceOs.CompareTo(inVersion);
	}
}
