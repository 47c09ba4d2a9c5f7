/*
 * Registers the device for remote push and reports opened pushes to the server on a per-frame
 * loop. Start applies the local notification settings, creates the native plugin object and reads
 * a device token from it. Update does nothing until the game reaches its GAMEUPDATE step. After
 * that it sends the token once, after login. On Android it then polls the plugin for a stored push
 * id, posts it and clears it, and it resets a nonzero badge count. registered and unregistered
 * change the token and the flag that the send step reads.
 */
using UnityEngine;
using Torteza.Net;

public class AppRemoteNotification : MonoBehaviour {
	
	private string packageName = "jp.co.torteza.sephi";
		
	private bool		registRemote				= false;
	private bool		isConnectLogined			= false;
	
	private string		deviceTokenString			= string.Empty;
	
	private ApiConnect	notificationConnect	= null;
	
	private AndroidJavaObject	javaObj = null;
	private string		unityObjectName	= null;
	private bool isAmazonToken = false;

	
	void Start()
	{
		// The object's name goes to the plugin's Initialize call below.
		unityObjectName = gameObject.name;
		AppLocalNotification.Invoke();

		notificationConnect = new ApiConnect();
			
		string pluginClass = packageName + ".GCMNotification";
		javaObj = new AndroidJavaObject (pluginClass);
		
		// A non-empty token marks the device as registered. A null or empty token leaves
		// registRemote false until registered() supplies one.
		deviceTokenString = javaObj.Call<string>("Initialize", unityObjectName);
		if( deviceTokenString != null &&
			!deviceTokenString.Equals(string.Empty) ) {
			registRemote = true;
			
		}
	}
	
	/// <summary>
	/// The token parameter is not read; the deviceTokenString field is posted. Both senders reuse
	/// one ApiConnect, and Init runs first each time to pick the API.
	/// </summary>
	void SendDeviceTokenToConnect(string token)
	{
		if(isAmazonToken == true)
		{
			notificationConnect.Init(Web.ApiUrl.API_ID.CONNECT_REGIST_NOTIFICATION_AMAZON, true);
		}
		else
		{
			notificationConnect.Init(Web.ApiUrl.API_ID.CONNECT_REGIST_NOTIFICATION, true);
		}
		notificationConnect.SetConnectApiMode(true);
		
		if(isAmazonToken == true)
		{
		   notificationConnect.AddPostParam("device_type", "3");
		}
		else
		{
			notificationConnect.AddPostParam("device_type", "1");
		}
		
		notificationConnect.AddPostParam("device_id", this.deviceTokenString );
		
		notificationConnect.AddPostParam("connect_app_id",	RalviVo.ConnectPlatform.GetConnectAppId().ToString());
		notificationConnect.AddPostParam("connect_session_id", RalviVo.Controller.ConnectSessionID);
		notificationConnect.AddPostParam("lang", NativeSystemInfo.Locale);
		
		//送信
		notificationConnect.Start();
	}
	
	/// <summary>
	/// The push id is sent as a GET parameter and the device token as term_id.
	/// </summary>
	void SendPushID(string pushId)
	{
		notificationConnect.Init(Web.ApiUrl.API_ID.CONNECT_TOUCH_NOTIFICATION, true);
		notificationConnect.SetConnectApiMode(true);
		notificationConnect.AddGetParam("push_id", pushId);
		notificationConnect.AddPostParam("connect_app_id",	RalviVo.ConnectPlatform.GetConnectAppId().ToString() );
		notificationConnect.AddPostParam("lang", NativeSystemInfo.Locale);
		notificationConnect.AddPostParam("term_id", this.deviceTokenString );
		notificationConnect.AddPostParam("connect_session_id", RalviVo.Controller.ConnectSessionID);
		notificationConnect.Start();
	}
	
	// テーブル作成等でiOSのDLLを読み込むのがために分離してます
	void UpdateRegistProcessForiOS ()
	{
		
	}
	
	// Connectへの送信
	void UpdateSendTokenProcess()
	{
		// isConnectLogined is set once the send starts, so the token is sent at most once per
		// component, and only after the login check passes.
		if(registRemote && !isConnectLogined && RalviVo.Controller.CheckLogin(true))
		{
            SendDeviceTokenToConnect(deviceTokenString);
			isConnectLogined = true;
		}
	}
	
	// Connectから来たのを受け取る
	void UpdateReceiveProcessForiOS()
	{

	}
		
	// テーブル作成等でAndroidのDLLを読み込むのがために分離してます
	void UpdateReceiveProcessForAndroid ()
	{
		// The id is cleared only after SendPushID has taken it, so at most one push id is
		// forwarded per frame.
		if(RalviVo.Controller.CheckLogin(true) && javaObj.Call<bool>("HasPushID"))
		{
		  string pushId = javaObj.Call<string>("GetPushID");
		  SendPushID(pushId);
		  javaObj.Call("ClearPushID");
		}
	}

	void UpdateReceiveProcess ()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			UpdateReceiveProcessForiOS();
		}else if(Application.platform == RuntimePlatform.Android) {
			UpdateReceiveProcessForAndroid();
		}
	}

	void Update ()
	{
		if( GameManager.MainStep != GameManager.MAINSTEP.GAMEUPDATE )
		{
			return;
		}
		
		//通信シーケンス
		UpdateSendTokenProcess();
		
		// Connectからプッシュ通知を飛ばして貰って
		// OpenURIとして受信する		
		UpdateReceiveProcess();
		
		// バッジ。ちょっと無駄処理かもしんないけど、残すかー・・
		if (NativeSystemInfo.GetBadgeNumber() != 0) {
			NativeSystemInfo.SetBadgeNumber(0);
		}
	}
	
	private void OnApplicationPause(bool pause) {
	}
	
	/// <summary>
	/// Setting registRemote lets UpdateSendTokenProcess send this token on a later frame if it has
	/// not sent one yet.
	/// </summary>
	public void registered( string message )
	{
		//正常にデバイストークンが引数messageに格納されている
		//AndroidのgsmManagerからもらってないので、ここに通知が来ない
		deviceTokenString = message;
		registRemote = true;
	}
	
	public void unregistered(string message)
	{
		deviceTokenString = string.Empty;
		registRemote = false;
	}
	
	public void receiveMessage(string message)
	{
	}
	
	public void receiveError(string message)
	{
	}
}
