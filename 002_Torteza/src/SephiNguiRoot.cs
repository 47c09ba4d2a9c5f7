/*
 * Acts as the root for the NGUI screens, reached through statics that use the instance set in
 * Awake. Start reads the base height from UIRoot and makes sure an image manager is attached.
 * LoadScene replaces the current native scene prefab under contentsRoot and starts the footer
 * badge request for it. UpdateAspect rescales every SephiNguiAspect below the root and shows
 * overPanel only when the layout is not in portrait mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SephiNguiRoot : MonoBehaviour {
	//シングルトンインスタンス
	private static SephiNguiRoot instance = null;

	// Public References
	public Camera nguiCamera;
	public Transform contentsRoot;
	public GameObject dialogBase;
	public GameObject overPanel;
	public GameObject footerPanel;
	/// <summary>
	/// Replaced in Start by UIRoot.minimumHeight when a UIRoot is present. The footer and my-page
	/// height calculations divide the screen height by this value.
	/// </summary>
	public float baseHeight = 600;

	private SephiNguiImageManager imgManager;
	private GameObject currentSceneObj;

	// Private
	private int nguiCameraMask;

    public static void UpdateAspect()
    {
        if (instance != null)
        {
            instance.UpdateAspectScale();
        }
    }

    public static float GetBaseHeight()
    {
        if (instance != null)
        {
            return instance.baseHeight;
        }
        return 0;
    }

	public static void LoadScene(string sceneName, Dictionary<string, string> getParams = null)
	{
		if (instance != null) {
			// Only one scene exists at a time: the previous one is torn down before the new prefab
			// is created.
			DestroyScene();
			// The prefab is loaded from Prefabs/NativeScene/ followed by the scene name.
			GameObject obj = Instantiate(Resources.Load("Prefabs/NativeScene/" + sceneName)) as GameObject;
			obj.transform.parent = instance.contentsRoot;

            obj.transform.localScale = Vector3.one; // 親がScaleされるためAdjustを行った後、遅れて呼ばれるため単位に戻す
			obj.name = sceneName;
			var script = obj.GetComponent< NativeBaseScene >();
			// Parameters are passed only when both the scene script and the parameter dictionary
			// exist. The same dictionary is posted with the badge request.
			if (script != null && getParams != null) {
				script.SetParams(getParams);
			}

			instance.currentSceneObj = obj;

            // フッターのバッジ取得
			SephiNguiFooter.StartFooterBadgeApi("Native_" + sceneName, getParams);
		}
	}
	public static void DestroyScene()
	{
		if (instance != null && instance.currentSceneObj != null)
		{
			var script = instance.currentSceneObj.GetComponent< NativeBaseScene >();
			if (script != null) {
				// The scene script's own Destroy runs before its GameObject is destroyed.
				script.Destroy();
			}

			Destroy(instance.currentSceneObj);
			instance.currentSceneObj = null;
		}
	}
	public static GameObject getDialogBase()
	{
		return instance.dialogBase;
	}
	public static Transform GetContentUIRoot()
	{
		return instance.contentsRoot;
	}
	public static GameObject getFooterRootPanel()
	{
		return instance.footerPanel;
	}

	// Singleton initializer
	/// <summary>
	/// Awake.
	/// </summary>
	void Awake()
	{
		instance = this;
	}
	void Start()
	{
		UIRoot root = GetComponent< UIRoot >();
		if (root != null)
		{
			baseHeight = root.minimumHeight;
		}

		imgManager = GetComponent< SephiNguiImageManager >();
		if (imgManager == null) {
			// Adding the component runs its Awake straight away, so the static image methods have
			// an instance after this point.
			imgManager = gameObject.AddComponent< SephiNguiImageManager >();
		}
	}

	private void UpdateAspectScale()
	{
		SephiNguiAspect[] list = GetComponentsInChildren< SephiNguiAspect >();
		foreach(var com in list) {
			com.UpdateScale();
		}
		//縦画面へのアスペクトによるベースUIの変形パネルのアクティブ状態遷移でコルーチンの起動が失敗するため処置
		if (overPanel != null) {
			// Portrait mode hides overPanel; any other mode shows it.
			if (Gui.LayoutManager.GetInstance().GetMode() == Gui.LayoutManager.DrawMode.PORTRAIT) {
				overPanel.SetActive(false);
			} else {
				overPanel.SetActive(true);
			}
		}
	}

	// UIカメラのマスクを遅延復活
	private IEnumerator CameraMaskDelay() {
		yield return new WaitForSeconds(2.0f);
		// After 2 seconds, restores the culling mask stored in nguiCameraMask.
		nguiCamera.cullingMask = nguiCameraMask;
	}

	public static Camera GetUI2DCamera()
	{
		return instance.nguiCamera;
	}
}
