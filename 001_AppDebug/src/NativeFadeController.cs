/// <summary>
/// Fade controls with empty bodies; IsEndFadeOut always returns false.
/// </summary>
public class NativeFadeController {
  public static void PlayFadeIn () {}

  public static void PlayFadeOut () {}

  public static bool IsEndFadeOut () {
    return false;
  }

  public static void FadeOn () {}

  public static void FadeOff () {}
}
