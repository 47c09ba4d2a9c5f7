namespace Torteza
{
	/// <summary>
	/// ビルドチャネル (AppConfig.BuildTarget). 0: AppStore, 1: Google Play, 2: Dev.
	/// 値はドメインリストの添字.
	/// </summary>
	public enum BuildChannelNo
	{
		Dev = 2,
	}
}
