using System;
using System.Security.Cryptography;
using Torteza.Utility;

namespace RalviVo
{
	public static class ConnectPlatform
	{
		public	const	int		ACCOUNT_TARGET_DEVELOP		= 0;
		public	const	int		ACCOUNT_TARGET_STAGING		= 1;
		public	const	int		ACCOUNT_TARGET_RELEASE		= 2;

		/// <summary>
		/// Indexed by the ACCOUNT_TARGET_* constants. Any value outside 0..2 throws
		/// IndexOutOfRangeException.
		/// </summary>
		private	static	readonly	string[]		DomainList		=
		{
			"http://dev-server.example/connect",
			"http://dev-server.example/connect",
			"https://portal.example",
		};

		private	static	readonly	string[]		ApiDomainList		=
		{
			"http://dev-server.example/connect_api",
			"http://dev-server.example/connect_api",
			"https://api1.portal.example",
		};
		
		public static string	GetConnectDomain(int buildTarget)
		{
			return DomainList[buildTarget];
		}

		public static string	GetApiConnectDomain(int buildTarget)
		{
			return ApiDomainList[buildTarget];
		}
		
		public static string MakeAutoAccount()
		{
			// 初キー、時刻、乱数
			System.Random rnd = new System.Random();
			// The name combines a fixed prefix, the local time to the second and a random value
			// below 0x00100000, zero-padded to 8 digits. Two calls within the same second differ only by
			// the random part.
			return "syterelTorteza" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + rnd.Next(0x00100000).ToString("d8");
		}
		public static string MakeAutoPassword()
		{
			// 初キー、経過時間、フレーム時間、乱数
			int		timeTick1		= (int)( UnityEngine.Time.deltaTime * 1000);
			int		timeTick2		= (int)( UnityEngine.Time.time * 100);
			byte[]	randomBytes		= new byte[16];
			RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
			rng.GetBytes(randomBytes);
			// 128 random bits as 32 hex digits carry the password's strength; the times add none.
			string	randomValue		= BitConverter.ToString(randomBytes).Replace("-", string.Empty);
			return "eaConnect" + timeTick2.ToString("0d10") + timeTick1.ToString("0d4") + randomValue;
		}

		/// <summary>
		/// Android and other platforms are registered under different app ids. The id is sent with
		/// login, sign-up and migration requests.
		/// </summary>
		public static int GetConnectAppId()
		{
			//-----------------------------
			// Androidの場合はAppId変更.
			//-----------------------------
			if(UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
			{
				return	50;
			}
			return	51;
		}
	}
}
