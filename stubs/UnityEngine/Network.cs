// Stand-in for the game engine (UnityEngine): WWW, which reads file:// addresses and fails every
// other request (there is no network here), and AndroidJavaClass / AndroidJavaObject, which call
// the Java-class stand-ins registered under their class names (AndroidJNI has no VM to attach to).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string a_name, string a_value)
		{
			fields.Add(new KeyValuePair<string, string>(a_name, a_value));
		}

		public void AddField(string a_name, int a_value)
		{
			AddField(a_name, a_value.ToString());
		}
	}

	public sealed class WWW : AsyncOperation, IDisposable
	{
		readonly byte[] m_bytes;

		public string url { get; private set; }
		public string error { get; private set; }

		public WWW(string a_url) : this(a_url, (WWWForm)null)
		{
		}

		public WWW(string a_url, WWWForm a_form)
		{
			url = a_url;
			if (a_url != null && a_url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				try
				{
					m_bytes = File.ReadAllBytes(new Uri(a_url).LocalPath);
				}
				catch (Exception e)
				{
					error = e.Message;
				}
			}
			else
			{
				error = "Couldn't resolve host: no network";
			}
			m_progress = 1f;
			m_done = true;
		}

		public byte[] bytes
		{
			get { return m_bytes ?? new byte[0]; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		public Texture2D texture
		{
			get
			{
				Texture2D texture = new Texture2D(8, 8);
				texture.LoadImage(m_bytes);
				return texture;
			}
		}

		public static string EscapeURL(string a_text)
		{
			return Uri.EscapeDataString(a_text);
		}

		public void Dispose()
		{
		}
	}

	public sealed class AndroidJavaException : Exception
	{
		public AndroidJavaException(string a_message) : base(a_message)
		{
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		static readonly Dictionary<string, object> s_classes = new Dictionary<string, object>();
		internal readonly object target;

		/// <summary>
		/// The stand-in answers the Java class's calls with its own public members of the same
		/// names.
		/// </summary>
		internal static void Register(string a_className, object a_standIn)
		{
			s_classes[a_className] = a_standIn;
		}

		internal AndroidJavaObject(object a_target)
		{
			target = a_target;
		}

		public AndroidJavaObject(string a_className, params object[] a_args)
		{
			if (!s_classes.TryGetValue(a_className, out target))
			{
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + a_className);
			}
		}

		object Invoke(string a_name, object[] a_args)
		{
			MethodInfo method = target.GetType().GetMethods()
				.FirstOrDefault(m => m.Name == a_name && m.GetParameters().Length == a_args.Length);
			if (method == null)
			{
				throw new AndroidJavaException("java.lang.NoSuchMethodError: " + a_name);
			}
			return method.Invoke(target, a_args);
		}

		static T Wrap<T>(object a_value)
		{
			if (typeof(T) == typeof(AndroidJavaObject) && !(a_value is AndroidJavaObject))
			{
				return (T)(object)new AndroidJavaObject(a_value);
			}
			return (T)a_value;
		}

		public void CallStatic(string a_name, params object[] a_args)
		{
			Invoke(a_name, a_args);
		}

		public T CallStatic<T>(string a_name, params object[] a_args)
		{
			return Wrap<T>(Invoke(a_name, a_args));
		}

		public T GetStatic<T>(string a_name)
		{
			object value = target.GetType().GetProperty(a_name)?.GetValue(target) ?? target.GetType().GetField(a_name)?.GetValue(target);
			return Wrap<T>(value);
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// There is no Java VM here: the Java-class stand-ins are plain objects that any thread may call.
	/// </summary>
	public static class AndroidJNI
	{
		public static int AttachCurrentThread()
		{
			return 0;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string a_className) : base(a_className)
		{
		}
	}
}
