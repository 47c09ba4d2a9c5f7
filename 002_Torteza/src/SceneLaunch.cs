using UnityEngine;
using Torteza;
using Gui;
using Torteza.Resource;

public class SceneLaunch : MonoBehaviour
{
	const string KEY_FIRSTBOOT = "Fast_Boot";
	bool firstboot;


	// Use this for initialization
	void Start()
	{
		// Screen_Full defaults to 1, so a fresh install starts in full screen.
		Screen.fullScreen = SyterelPlayerPrefs.GetInt("Screen_Full", 1) > 0;

		firstboot = false;
	}

	// Update is called once per frame
	void Update()
	{
		// While firstboot is false, Title is loaded without waiting for a movie.
		if (!firstboot || Movie.Update())
		{
			//切り替え.
			Application.LoadLevel("Title");
		}
	}
}
