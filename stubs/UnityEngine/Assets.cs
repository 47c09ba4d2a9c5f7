// Stand-in for the engine's assets and media components: textures (a PNG or JPEG gives its size),
// audio, animators, particles, materials, renderers, cameras and asset bundles. No rendering and
// no sound: each keeps the plain state that the game sets and reads, and records what is played.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		/// <summary>A 1x1 blank PNG.</summary>
		public static readonly byte[] BlankPng = Convert.FromBase64String(
			"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==");
		byte[] encoded = BlankPng;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>Reads the width and height of a PNG or JPEG; false for other data.</summary>
		public bool LoadImage(byte[] data)
		{
			// Only the size is read from the header and the bytes are kept; no pixels are decoded,
			// unlike Unity, which decodes the image into the texture.
			int w, h;
			if (!ImageSize(data, out w, out h)) return false;
			width = w;
			height = h;
			encoded = data;
			return true;
		}
		public bool LoadImage(byte[] data, bool markNonReadable) { return LoadImage(data); }
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		/// <summary>
		/// Apply and SetPixels do nothing in this stub, unlike Unity, where they write pixel data
		/// to the texture.
		/// </summary>
		public void SetPixels(int x, int y, int w, int h, Color[] colors) { }

		internal static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null) return false;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
				h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
				return true;
			}
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length && d[i] == 0xFF)
				{
					int marker = d[i + 1];
					int len = d[i + 2] << 8 | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = d[i + 5] << 8 | d[i + 6];
						w = d[i + 7] << 8 | d[i + 8];
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}
	}

	public class Font : Object { }

	public class Material : Object
	{
		public Texture mainTexture;
		public Vector2 mainTextureOffset;
		public Color color = Color.white;
		public int renderQueue = 3000;
		public Shader shader;
		public Material() { }
		/// <summary>
		/// The copy leaves mainTextureOffset at zero, unlike Unity, which copies every property of
		/// the source material.
		/// </summary>
		public Material(Material source) { mainTexture = source.mainTexture; color = source.color; renderQueue = source.renderQueue; shader = source.shader; }
		public Material(Shader shader) { this.shader = shader; }
		/// <summary>
		/// The value is ignored in this stub, unlike Unity, which sets the named shader property.
		/// </summary>
		public void SetFloat(string property, float v) { }
	}

	/// <summary>
	/// A shader is made for any name, unlike Unity, which returns null when no shader of that name
	/// exists.
	/// </summary>
	public class Shader : Object { public static Shader Find(string name) { return new Shader { name = name }; } }

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();
		public int sortingOrder;
		public string sortingLayerName = "Default";
	}
	public class MeshRenderer : Renderer { }
	public class TrailRenderer : Renderer { public float time; }

	public class Camera : Behaviour
	{
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public int depth;
		public int cullingMask = -1;
	}

	public class AudioClip : Object
	{
		public float length = 1f;
	}

	public class AudioSource : Behaviour
	{
		/// <summary>What was played, as "clip" or "clip (one shot SCALE)": the stand-in's audio state.</summary>
		public readonly List<string> Played = new List<string>();
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;
		public float spatialBlend;
		public float time;
		bool playing;
		float endsAt;
		public bool isPlaying { get { return playing && (loop || Engine.Now < endsAt) && clip != null; } }
		public void Play() { Start(0f); }
		public void PlayDelayed(float delay) { Start(delay); }
		void Start(float delay)
		{
			playing = true;
			endsAt = Engine.Now + delay + (clip != null ? clip.length : 0f);
			Played.Add(clip != null ? clip.name : "(none)");
		}
		public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1f); }
		public void PlayOneShot(AudioClip c, float volumeScale) { Played.Add((c != null ? c.name : "(none)") + " (one shot " + volumeScale.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + ")"); }
		public void Stop() { playing = false; }
		public void Pause() { playing = false; }
	}

	/// <summary>Parameters and a current state; the host's tables move the state where an animation asset would.</summary>
	public class Animator : Behaviour
	{
		public readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();
		public readonly List<string> Played = new List<string>();
		/// <summary>The current state's name, set by Play and by the host's stand-in of the animation.</summary>
		public string State = "";
		/// <summary>Called when a parameter changes or a state is played: the host's stand-in of the animation asset.</summary>
		public Action<Animator> OnChanged;

		public void SetBool(string name, bool v) { Parameters[name] = v; Changed(); }
		public void SetInteger(string name, int v) { Parameters[name] = v; Changed(); }
		public void SetFloat(string name, float v) { Parameters[name] = v; Changed(); }
		public float GetFloat(string name) { object v; return Parameters.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
		static readonly Dictionary<int, string> hashes = new Dictionary<int, string>();
		/// <summary>
		/// The hash comes from string.GetHashCode, so its values differ from Unity's; shortNameHash
		/// uses the same function, so the two agree within this stub.
		/// </summary>
		public static int StringToHash(string name) { int h = name.GetHashCode(); hashes[h] = name; return h; }
		public void Play(int stateHash) { string s; Play(hashes.TryGetValue(stateHash, out s) ? s : stateHash.ToString(), 0, 0f); }
		public void Play(string state) { Play(state, 0, 0f); }
		public void Play(string state, int layer) { Play(state, layer, 0f); }
		public void Play(string state, int layer, float normalizedTime) { SetState(state); Played.Add(state); Changed(); }
		public void SetState(string state) { State = state; }
		void Changed() { if (OnChanged != null) OnChanged(this); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) { return new AnimatorStateInfo(State); }
	}

	public struct AnimatorStateInfo
	{
		readonly string state;
		internal AnimatorStateInfo(string state) { this.state = state ?? ""; }
		public int shortNameHash { get { return state.GetHashCode(); } }
	}

	public class AnimationClip : Object { public float length = 1f; }

	/// <summary>Plays a named clip for its length (clipLength seconds, there being no clip assets), then stops.</summary>
	public class Animation : Behaviour, System.Collections.IEnumerable
	{
		public readonly List<string> Played = new List<string>();
		public AnimationClip clip;
		public float clipLength = 0.5f;
		float endsAt = -1f;
		public bool isPlaying { get { return Engine.Now < endsAt; } }
		public bool Play() { return Play(clip != null ? clip.name : ""); }
		public bool Play(string name) { endsAt = Engine.Now + clipLength; Played.Add(name); return true; }
		public void PlayQueued(string name) { Play(name); }
		public void Stop() { endsAt = -1f; }
		/// <summary>
		/// The enumeration is always empty, unlike Unity, which yields the component's animation
		/// states.
		/// </summary>
		public System.Collections.IEnumerator GetEnumerator() { return new object[0].GetEnumerator(); }
	}

	public class BoxCollider2D : Behaviour { public Vector2 size; public Vector2 offset; }

	public class ParticleSystem : Component
	{
		public bool enableEmission = true;
		public bool isPlaying { get; private set; }
		public bool loop;
		public float duration = 1f;
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Clear() { }
	}

	/// <summary>A zip whose entries become blank assets named after the entry.</summary>
	public class AssetBundle : Object
	{
		readonly List<Object> assets = new List<Object>();

		public static AssetBundleCreateRequest CreateFromMemory(byte[] data)
		{
			AssetBundleCreateRequest r = new AssetBundleCreateRequest();
			r.assetBundle = Read(data);
			r.isDone = true;
			return r;
		}

		internal static AssetBundle Read(byte[] data)
		{
			if (data == null) return null;
			AssetBundle b = new AssetBundle();
			try
			{
				using (ZipFile zip = ZipFile.Read(new MemoryStream(data)))
					foreach (ZipEntry e in zip.Entries.Where(e => !e.IsDirectory))
						b.assets.Add(Blank(e.FileName));
			}
			catch (Exception) { return null; }
			return b;
		}
		static Object Blank(string entry)
		{
			string ext = Path.GetExtension(entry).ToLowerInvariant();
			Object o = ext == ".png" || ext == ".jpg" ? (Object)new Texture2D(2, 2) : ext == ".txt" || ext == ".json" ? (Object)new TextAsset() : new AudioClip();
			o.name = Path.GetFileNameWithoutExtension(entry);
			return o;
		}

		public T[] LoadAllAssets<T>() where T : Object { return assets.OfType<T>().ToArray(); }
		public Object[] LoadAllAssets(Type type) { return assets.Where(type.IsInstanceOfType).ToArray(); }
		public T LoadAsset<T>(string name) where T : Object { return assets.OfType<T>().FirstOrDefault(a => a.name == Path.GetFileNameWithoutExtension(name)); }
		public Object LoadAsset(string name, Type type) { return assets.FirstOrDefault(a => type.IsInstanceOfType(a) && a.name == Path.GetFileNameWithoutExtension(name)); }
		public Object Load(string name) { return assets.FirstOrDefault(a => a.name == Path.GetFileNameWithoutExtension(name)); }
		public Object Load(string name, Type type) { return LoadAsset(name, type); }
		public bool Contains(string name) { return Load(name) != null; }
		/// <summary>
		/// The argument is ignored in this stub; it only sets the destroyed flag.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}
}
