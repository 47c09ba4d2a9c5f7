/*
 * Passes dialog requests to an Android Java object held in a static field. SetAndroidJavaObject
 * must run first, because every other method calls through that object.
 */
using UnityEngine;

public class NativeDialogBox {
  private static AndroidJavaObject webView;

  private static int result = -1;

  public static void SetAndroidJavaObject(AndroidJavaObject obj)
  {
    webView = obj;
  }

  public static void MessageBox(string title, string message)
  {
    webView.Call("SetAlertOkWindow", title, message);
  }

  public static void DialogBoxOkCancel(string title, string message)
  {
    // The default cancel label goes before "OK", in the same cancel-then-ok order the
    // four-argument overload uses.
    webView.Call("SetAlertWindow", title, message,  "キャンセル", "OK", false);
  }

  public static void DialogBoxOkCancel (string title, string message, string ok, string cancel)
  {
    webView.Call("SetAlertWindow", title, message,  cancel, ok, false);
  }

  /// <summary>
  /// Asks the Java side for the latest dialog result each time rather than returning the stored
  /// value.
  /// </summary>
  public static int getResult(){
    result = webView.Call<int>("GetAlertWindowResullt");
    return result;
  }

  public static void OpenApplicationQuitDialog()
  {
      webView.Call("AlertDialogQuitOpen");
  }

  public static void OpenDialogHardwareAcceleration()
  {
      webView.Call("AlertHalSelect");
  }
}
