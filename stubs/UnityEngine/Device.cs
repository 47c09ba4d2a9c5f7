// Stand-in for the phone: the Android plugins reached through AndroidJavaObject/AndroidJavaClass,
// and Handheld. Every call is printed ("[device] Class.method(args)") and answered with the
// type's default value (a new proxy object where a Java object is asked for), unless the host
// gave the phone's answer to that call (Answers: the facts of the phone, such as its data folder).
// A call repeated at once (a poll) is printed once.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		/// <summary>The calls made so far, as printed: what the game asked of the phone.</summary>
		public static readonly List<string> Calls = new List<string>();
		/// <summary>The phone's answers, by "Class.method" (the class's last name part), that the host gives.</summary>
		public static readonly Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();
		static string lastPrinted;
		readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
			Record("new", args);
		}

		void Record(string method, object[] args)
		{
			string line = "[device] " + className.Split('.').Last() + "." + method + "(" + string.Join(", ", (args ?? new object[0]).Select(Show).ToArray()) + ")";
			lock (Calls)
			{
				Calls.Add(line);
				if (line == lastPrinted) return;
				lastPrinted = line;
			}
			Console.WriteLine(line);
		}
		static string Show(object a) { return a == null ? "null" : a is AndroidJavaObject ? ((AndroidJavaObject)a).className : a.ToString(); }

		T Answer<T>(string method, object[] args)
		{
			Func<object[], object> answer;
			if (Answers.TryGetValue(className.Split('.').Last() + "." + method, out answer)) return (T)answer(args);
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(className + "." + method);
			if (typeof(T) == typeof(object)) return default(T);
			return default(T);
		}

		public void Call(string method, params object[] args) { Record(method, args); Answer<object>(method, args); }
		public T Call<T>(string method, params object[] args) { Record(method, args); return Answer<T>(method, args); }
		public void CallStatic(string method, params object[] args) { Record(method, args); Answer<object>(method, args); }
		public T CallStatic<T>(string method, params object[] args) { Record(method, args); return Answer<T>(method, args); }
		public T Get<T>(string field) { Record("get " + field, null); return Answer<T>(field, null); }
		public T GetStatic<T>(string field) { Record("get " + field, null); return Answer<T>(field, null); }
		public void Set<T>(string field, T value) { Record("set " + field, new object[] { value }); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
	public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }

	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			Console.WriteLine("[device] Handheld.PlayFullScreenMovie(" + path + ")");
			return true;
		}
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			return PlayFullScreenMovie(path, bgColor, controlMode, FullScreenMovieScalingMode.AspectFit);
		}
	}
}
