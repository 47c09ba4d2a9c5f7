/*
 * Keeps a pack of files joined end to end, along with a header (signature, entry count, start of
 * the data area) and one entry per file (name, offset from the data start, size). SetData parses
 * the raw binary layout through SetInfo and keeps a copy of the buffer only when the result is
 * valid. After that, Load cuts a named file out of that buffer. Serialize and Deserialize carry
 * only the header and the entries through BinaryFormatter, in that order. A nested binder limits
 * which types can be restored.
 */
using System.IO;
using System.Text;
using System.Collections.Generic;
using System;

namespace Torteza.Resource
{
	//パック化ファイル管理クラス
	//ヘッダ構造
	//	Sinature：固有値
	//	Count	:パック化されたファイルの総数
	//	TopOffset : データの先頭位置
	//
	//ファイル情報リスト構造
	//	NameLength	: ファイル名文字数
	//	Filename	: ファイル名
	//	Offset		: データに対する保存位置
	//	Size		: ファイル容量
	//
	//データ構造
	//	[binaryData1][binaryData2][binaryData3][binaryData4]...[end]
	//	ファイル同士を結合しただけの状態
	[System.Serializable]
	public class PackFile: ICloneable
	{
		/// <summary>
		/// The whole buffer passed to SetData, header included, which is why entry offsets are
		/// added to Header.DataTopOffset. It is left out of serialization, so Serialize output
		/// holds only the index.
		/// </summary>
		[NonSerialized]byte[] Data;						//データ

		FileHeader Header	= new FileHeader();			//ヘッダ情報
		List<FileInfo> FileInfoList = new List<FileInfo>();	//個々へのファイル情報

		public PackFile()
		{
			//none.
		}
		public PackFile(PackFile file)
		{
			Header			= file.Header.Clone() as FileHeader;
			// The new list is separate, but it holds the same FileInfo objects as the source. Only
			// adding or removing entries is independent between the copies.
			FileInfoList	= new List<FileInfo>(file.FileInfoList);

			Data = null;
			if (file.Data != null) {
				Data = file.Data.Clone() as byte[];
			}
		}

		//複製
		public virtual object Clone()
		{
			return new PackFile(this);
		}	

		//シリアライズ
		//	Object→byte[]
		public byte[] Serialize() {
			if (Header == null || FileInfoList.Count == 0) {
				return null;
			}
			var formatter	= new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			var memoryStream= new MemoryStream();

			//ヘッダ情報をシリアライズ
			formatter.Serialize(memoryStream, Header);
			//ファイル情報をシリアライズしていく
			foreach (var f in FileInfoList) {
				formatter.Serialize(memoryStream, f);
			}
			return memoryStream.ToArray();
		}

		//デシリアライズ
		//	byte[] → Objectへ復元
		public bool Deserialize(byte[] data)
		{
			var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			formatter.Binder = new PackFileBinder();
			var memoryStream = new MemoryStream(data);

			//ヘッダ領域
			Header = formatter.Deserialize(memoryStream) as FileHeader;
			if (Header == null) {
				return false;
			}
			//データ領域
			FileInfoList.Clear();
			for (var i = 0; i < Header.Count; ++i) {
				var info = formatter.Deserialize(memoryStream) as FileInfo;

				if (info == null) {
					Header = null;
					FileInfoList.Clear();
					return false;
				}
				FileInfoList.Add(info);
			}
			return true;
		}

		//ロード
		//ファイル情報から指定ファイルを切り出し
		public byte[] Load(string filename) {
			if (Header == null || FileInfoList == null || FileInfoList.Count == 0 || Data == null) {
				return null;
			}

			// Find matches the exact name and returns the first hit, so with duplicate names only
			// the first entry can be reached.
			var info = FileInfoList.Find(i=>i.Name == filename);
			if (info == null) {
				return null;
			}

			var r = new byte[info.Size];
			// The absolute position is DataTopOffset plus the entry Offset. For example,
			// DataTopOffset 40, Offset 100 and Size 16 copy Data[140..155]. Array.Copy throws if
			// that range runs past Data.
			Array.Copy(Data, Header.DataTopOffset+info.Offset, r, 0, info.Size);
			return r;
		}

		//info取得
		public FileInfo GetInfo(string filename) {
			var info = FileInfoList.Find(i=>i.Name == filename);
			if( info!= null) {
				// The entry is cloned so the stored Offset stays relative. The returned copy
				// carries an absolute position within Data.
				info = (FileInfo)info.Clone();
				info.Offset += Header.DataTopOffset;
			}
			return info;
		}
		public bool IsExist(string filename) {
			return GetInfo(filename) != null;
		}


		//含有ファイル一覧を取得
		public List<string> FileList() {
			var r = new List<string>();
			foreach (var f in FileInfoList) {
				r.Add(f.Name);
			}
			return r;
		}

		//正規化確認
		public bool IsValid {
			get {
				if (Header.IsValid == false) {
					return false;
				}
				if (FileInfoList.Count == 0) {
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Reads the little-endian layout: a uint32 signature, a byte count (at most 255 entries)
		/// and an int32 data start. Each entry then has a byte name length, that many UTF-8 bytes,
		/// an int32 offset and an int32 size.
		/// </summary>
		public PackFile SetInfo(byte[] data)
		{
			if (data == null) {
				return this;
			}

			//ヘッダ情報
			System.IO.BinaryReader reader = new BinaryReader(new MemoryStream(data));

			Header.Signature	= reader.ReadUInt32();
			// On a signature mismatch nothing more is read, and Count and the entry list keep
			// their earlier values.
			if (Header.IsValid == false) {
				return this;
			}
			Header.Count		= reader.ReadByte();
			Header.DataTopOffset= reader.ReadInt32();
			//ファイル情報
			for (var i = 0; i < Header.Count; ++i) {
				var info = new FileInfo();

				info.NameLength = reader.ReadByte();
				// NameLength counts bytes, not characters, because ReadBytes takes exactly that
				// many bytes before decoding.
				info.Name		= Encoding.UTF8.GetString(reader.ReadBytes(info.NameLength));
				info.Offset		= reader.ReadInt32();
				info.Size		= reader.ReadInt32();
				// Entries are appended to what the list already holds.
				FileInfoList.Add(info);
			}
			return this;
		}

		public PackFile SetData(byte[] data)
		{
			// SetInfo returns this, so IsValid here checks the freshly parsed signature and
			// requires at least one entry.
			if (SetInfo(data).IsValid) {
				Data = data.Clone() as byte[];
			}
			return this;
		}

		// << デバッグ

		public void Print()
		{
			if (Header == null) {
				return;
			}

			var s = string.Empty;
			s += string.Format("Header\n  Sig{0:X}\n  Num{1}\n  Top{2}\n", Header.Signature, Header.Count, Header.DataTopOffset);
			foreach (var i in FileInfoList) {
				s += string.Format("File{0}\n  Ofs{1}\n  Size{2}\n", i.Name, i.Offset, i.Size);
			}
		}

		// >>

		//復元を許可する型の制限
		sealed class PackFileBinder : System.Runtime.Serialization.SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Matching uses the type's full name only; assemblyName is not consulted.
				if (typeName == typeof(FileHeader).FullName) {
					return typeof(FileHeader);
				}
				if (typeName == typeof(FileInfo).FullName) {
					return typeof(FileInfo);
				}
				throw new System.Runtime.Serialization.SerializationException(typeName);
			}
		}

		//ヘッダ
		[System.Serializable]
		public class FileHeader: ICloneable
		{
			//固有値
			static int SignatureValue = 324508639;

			public FileHeader()
			{
				Signature	= 0;
				Count		= 0;
				DataTopOffset	= 0;
			}
			public FileHeader(FileHeader header)
			{
				Signature	= header.Signature;
				Count		= header.Count;
				DataTopOffset = header.DataTopOffset;
			}

			public bool IsValid
			{
				get {
					// A header built by the default constructor has Signature 0, so it stays
					// invalid until a matching value is read.
					return (SignatureValue == Signature);
				}
			}

			//固有値
			public uint Signature
			{
				get;
				protected internal set;
			}

			//ファイル数
			public int Count
			{
				get;
				protected internal set;
			}

			//データ位置
			public int DataTopOffset
			{
				get;
				protected internal set;
			}

			public virtual object Clone()
			{
				return new FileHeader(this);
			}
		}


		//含有ファイル情報
		//	ヘッダの直後に配置
		[System.Serializable]
		public class FileInfo: ICloneable
		{
			public FileInfo()
			{
				NameLength	= 0;
				Name		= string.Empty;
				Offset		= 0;
				Size		= 0;
			}
			public FileInfo(FileInfo info)
			{
				NameLength	= info.NameLength;
				Name		= info.Name;
				Offset		= info.Offset;
				Size		= info.Size;
			}

			//ファイル名文字数
			public int NameLength
			{
				get;
				protected internal set;
			}

			//ファイル名
			public string Name
			{
				get;
				protected internal set;
			}

			//データに対するオフセット
			public int Offset
			{
				get;
				protected internal set;
			}

			//ファイルサイズ
			public int Size
			{
				get;
				protected internal set;
			}

			//複製
			public virtual object Clone()
			{
				return new FileInfo(this);
			}
		}
	}
}
