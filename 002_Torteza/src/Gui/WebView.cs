namespace Gui
{
	/// <summary>
	/// WebViewの番号 (LayoutManagerが持つWebViewObjectの添字).
	/// </summary>
	public static class WebView
	{
		public const int WEBVIEW_MAIN = 0;
	}
}
