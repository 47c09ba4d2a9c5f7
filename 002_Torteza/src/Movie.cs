using UnityEngine;

/// <summary>
/// ムービー再生.
/// </summary>
internal static class Movie {
	/// <summary>
	/// 向きの待機時間秒.
	/// </summary>
	private const float BACK_ORIENTATION_WAIT	= 1.0f;

	/// <summary>
	/// ムービー再生開始遅延時間.
	/// </summary>
	private const float START_DELAY_IOS			= 0.1f;


	/// <summary>
	/// 開始時間.
	/// </summary>
	private static float startTime;
	/// <summary>
	/// プレイするムービーファイル名.
	/// </summary>
	private static string currentMovieName			= string.Empty;
	/// <summary>
	/// 遅延再生時間.
	/// </summary>
	private static float delayPlayTime				= 0.0f;

	/// <summary>
	/// 元の向き.
	/// </summary>
	static ScreenOrientation oldOrientation;

	/// <summary>
	/// ムービー再生中かどうか.
	/// </summary>
	public static bool IsPlaying { get; private set; }

	/// <summary>
	/// ムービーを再生する.
	/// </summary>
	public static void playMovie() {
		playMovieDirect("movie_sephi");
	}

	/// <summary>
	/// ムービーを再生する.
	/// </summary>
	/// <param name="movieName">Movie name.</param>
	public static void playMovieDirect(string movieName) {
		IsPlaying	= true;

		// The name gets ".mp4" added, so pass it without an extension.
		currentMovieName	= movieName + ".mp4";

		// The earlier orientation is saved so Update can restore it after playback.
		oldOrientation	= Screen.orientation;
		Screen.orientation = ScreenOrientation.Landscape;
		startTime	= Time.time;

		// The movie is shown with no controls, fitted inside the screen, with black bars.
		Handheld.PlayFullScreenMovie (currentMovieName, Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFit);		// ムービー再生
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	public static bool Update() {
		// Update reports the end one second after the call, without checking whether the movie
		// itself has stopped.
		float diff = Time.time - startTime;
		if( BACK_ORIENTATION_WAIT < diff ) {
			IsPlaying		= false;

			// Restoring the old orientation and then setting AutoRotation leaves the screen free
			// to rotate.
			Screen.orientation = oldOrientation;
			Screen.orientation = ScreenOrientation.AutoRotation;
			return true;
		}

		return false;
	}
}
