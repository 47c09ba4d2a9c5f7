/*
 * Loads a file that is already in the resource cache after a short random wait, as a per-frame
 * process, and exposes its bytes and recorded image size. Request only stores the paths and
 * registers OnProcessForAndroid. That process counts the wait down, reads the whole file, looks
 * its size up in FileImageSizeTable and then sets the done and error flags.
 */
using UnityEngine;
using System.IO;
using Torteza.Net;

namespace Torteza.Resource
{
	public class FileLocalAsyncLoader : IResourceLoader
	{
		// ステータス.
		private bool isDone = false;
		private bool isError = false;

		// HTTPDLオブジェクト.
		IHttpData httpData;
		byte[] bytes = null;

		private string filePath = string.Empty;
		private string fileFullPath = string.Empty;

		/// <summary>
		/// Seconds still to wait before the file is read.
		/// </summary>
		private float delayAndroid = 0;
		private Vector2 imageSize = Vector2.zero;

		protected internal FileLocalAsyncLoader()
		{
		}

		/// <summary>
		/// ダウンロード終了ステータス.
		/// </summary>
		public bool IsDone
		{
			get { return this.isDone; }
		}
		public bool IsError
		{
			get { return this.isError; }
		}

		/// <summary>
		/// バイナリデータ.
		/// </summary>
		public byte[] Bytes
		{
			get
			{
				if (this.bytes != null)
				{
					return this.bytes;
				}
				return null;
			}
		}

		/// <summary>
		/// 破棄.
		/// </summary>
		public void Dispose()
		{
			this.bytes = null;
			Http.CancelRequest(this.httpData);
			this.httpData = null;
		}

		/// <summary>
		/// ファイル名取得.
		/// </summary>
		/// <returns></returns>
		public string GetFilePath()
		{
			return this.filePath;
		}

		/// <summary>
		/// 取得済みの画像サイズからテクスチャを作成する.
		/// </summary>
		/// <param name="format"></param>
		/// <returns></returns>
		public Texture2D CreateImageTexture(TextureFormat format = TextureFormat.ARGB4444)
		{
			// The size comes from FileImageSizeTable, so a file with no recorded size yields null.
			if (this.imageSize.x > 0f && this.imageSize.y > 0f)
			{
				if (AppConfig.isLowSpec)
				{
					format = TextureFormat.ARGB4444;
				}
				Texture2D tex = new Texture2D((int)this.imageSize.x, (int)this.imageSize.y, format, false);
				tex.LoadImage(this.bytes);
				tex.Apply(true, true);
				return tex;
			}
			return null;
		}

		/// <summary>
		/// ロードメソッド.
		/// </summary>
		/// <param name="_filePath"></param>
		public bool Request(string _filePath)
		{
			this.filePath = _filePath;
			this.fileFullPath = ResourceManager.GetCachePath() + _filePath;

			// 待ち時間をランダム待ちさせる。ファイル書き込みエラー回避のため.
			this.delayAndroid = Random.Range(0.25f, 1f);
			// The wait is drawn between 0.25 and 1 seconds, and Request always returns true; the
			// result appears later through IsDone and IsError.
			Main.RegistProceses(this.OnProcessForAndroid);
			return true;
		}

		void OnHttpProgress(IHttpData httpObj)
		{
		}

		void OnHttpSuccess(IHttpData httpObj)
		{
			if (httpObj.Image != null)
			{
				this.imageSize = new Vector2(httpObj.Image.width, httpObj.Image.height);

				// この画像を捨てる
				httpObj.Image = null;
				Resources.UnloadUnusedAssets();
			}

			this.bytes = this.httpData.Bytes;

			this.isDone = true;
			this.isError = false;
		}

		void OnHttpError(IHttpData httpObj)
		{
			this.isDone = true;
			this.isError = true;
		}

		/// <summary>
		/// ファイルに触っている間は他から触りにくいので、待ち時間の後に直接ロードで対応する.
		/// </summary>
		/// <returns></returns>
		bool OnProcessForAndroid()
		{
			// 待ち時間ある場合は進める.
			if (this.delayAndroid > 0)
			{
				// Example: a 0.5 second wait at 60 frames per second lasts about 30 frames.
				this.delayAndroid -= Time.deltaTime;
				return false;
			}

			// ファイル開く.
			try
			{
				// A missing or unreadable file ends in the error state instead of throwing to the
				// caller.
				FileStream f = new FileStream(fileFullPath, FileMode.Open, FileAccess.Read);
				this.bytes = new byte[f.Length];
				f.Read(this.bytes, 0, this.bytes.Length);
				f.Close();

				// 画像の大きさを取得し直す.
				this.imageSize = FileImageSizeTable.GetSize(filePath);
			}
			catch (System.Exception)
			{
				this.isDone = true;
				this.isError = true;
				return true;
			}
			this.isDone = true;
			this.isError = false;
			return true;
		}
	}
}
