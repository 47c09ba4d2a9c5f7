namespace Gui
{
	/// <summary>
	/// インジケーター (WebViewPluginにintで渡す種類).
	/// </summary>
	public static class Indicator
	{
		public enum IndicateType
		{
			API,
		}
	}
}
