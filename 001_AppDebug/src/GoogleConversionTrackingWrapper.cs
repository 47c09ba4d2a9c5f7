/*
 * Sets up a single tracking component from a Resources prefab and passes purchase events to a
 * static Android Java method. GetInstance loads the prefab only when no instance exists. Awake
 * also registers whichever copy wakes up. TrackPurchase never touches the instance.
 */
using UnityEngine;

public class GoogleConversionTrackingWrapper : MonoBehaviour {
  	private static GoogleConversionTrackingWrapper instance = null;

  	private static AndroidJavaClass pluginAndroid;

  	/// <summary>
  	/// The Java class handle is created on first access and reused by every later call.
  	/// </summary>
  	private static AndroidJavaClass PluginAndroid {
    		get {
      			if (pluginAndroid == null) {
        			pluginAndroid = new AndroidJavaClass("jp.co.torteza.ads.GoogleConversionTrackingWrapper");
      			}
      			return pluginAndroid;
    		}
  	}

  	public static void Initialize () {
    		GetInstance ();
  	}

  	public static GoogleConversionTrackingWrapper GetInstance () {
    		if (instance == null) {
      			// For an active prefab, Awake runs during Instantiate and has already set instance
      			// before GetComponent assigns it again.
      			GameObject obj = Instantiate(Resources.Load ("Prefabs/Google/GoogleConversionTrackingWrapper")) as GameObject;
      			instance = obj.GetComponent<GoogleConversionTrackingWrapper> ();
    		}
    		return instance;
  	}

  	/// <summary>
  	/// Needs no prior Initialize; the arguments go straight to the Java static method.
  	/// </summary>
  	public static void TrackPurchase (string productId, double price, string currency) {
    		PluginAndroid.CallStatic ("trackPurchase", productId, price, currency);
  	}

	void Awake () {
		instance = this;
	}
}
