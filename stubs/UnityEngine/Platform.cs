// Stand-in for the game engine (UnityEngine): time, the log, input state that the start sets, the
// screen, the application and its folders, PlayerPrefs kept in a file in the data folder, and the
// device's settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Time moves only through Advance, and most device, screen and system values here are fixed
	/// numbers or plain fields rather than readings from hardware.
	/// </summary>
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static int frameCount { get; private set; }

		/// <summary>
		/// The engine caps one frame's time at a third of a second.
		/// </summary>
		internal static void Advance(float a_seconds)
		{
			deltaTime = Mathf.Min(a_seconds, 0.3333333f);
			time += deltaTime;
			frameCount++;
		}

		internal static void Reset()
		{
			time = deltaTime = 0f;
			frameCount = 0;
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild
		{
			// Always false here, while Unity reports true in the editor and in development builds.
			get { return false; }
		}

		internal static TextWriter output = Console.Out;

		static void Write(string a_prefix, object a_message)
		{
			lock (output)
			{
				output.WriteLine(a_prefix + a_message);
				output.Flush();
			}
		}

		public static void Log(object a_message)
		{
			Write(string.Empty, a_message);
		}

		public static void LogWarning(object a_message)
		{
			Write("Warning: ", a_message);
		}

		public static void LogError(object a_message)
		{
			Write("Error: ", a_message);
		}

		public static void LogException(Exception a_exception)
		{
			Write("Exception: ", a_exception);
		}
	}

	public enum KeyCode
	{
		None,
		Escape
	}

	public enum DeviceOrientation
	{
		Unknown,
		Portrait,
		PortraitUpsideDown,
		LandscapeLeft,
		LandscapeRight,
		FaceUp,
		FaceDown
	}

	public enum ScreenOrientation
	{
		Unknown,
		Portrait,
		PortraitUpsideDown,
		LandscapeLeft,
		LandscapeRight,
		AutoRotation
	}

	/// <summary>
	/// The input state, which the start sets from the typed commands.
	/// </summary>
	public static class Input
	{
		internal static Vector3 pointer;
		internal static bool buttonDown;
		internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

		public static Vector3 mousePosition
		{
			get { return pointer; }
		}

		public static bool GetMouseButton(int a_button)
		{
			return a_button == 0 && buttonDown;
		}

		public static int touchCount
		{
			// Always 0 here, while Unity counts the fingers on a touch screen.
			get { return 0; }
		}

		public static bool GetKeyUp(KeyCode a_key)
		{
			return keysUp.Contains(a_key);
		}

		public static DeviceOrientation deviceOrientation
		{
			// Worked out from the screen's shape here, so 1280 by 720 gives LandscapeLeft, where
			// Unity reads the device's sensors.
			get { return Screen.width >= Screen.height ? DeviceOrientation.LandscapeLeft : DeviceOrientation.Portrait; }
		}
	}

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
		public static float dpi = 160f;
		public static ScreenOrientation orientation = ScreenOrientation.AutoRotation;
		public static bool autorotateToLandscapeLeft = true;
		public static bool autorotateToLandscapeRight = true;
		public static bool autorotateToPortrait = true;
		public static bool autorotateToPortraitUpsideDown = true;
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch,
		English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic,
		Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese,
		Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, Unknown
	}

	public static class Application
	{
		/// <summary>
		/// This device's folder: PlayerPrefs, the cache and the documents live there.
		/// </summary>
		internal static string dataFolder = Path.Combine(Path.GetTempPath(), "engine-data");

		public static int targetFrameRate = -1;
		public static string loadedLevelName { get; internal set; }

		public static string temporaryCachePath
		{
			get { return Folder("cache"); }
		}

		static string Folder(string a_name)
		{
			string path = Path.Combine(dataFolder, a_name);
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// The device's language, from the machine's locale.
		/// </summary>
		public static SystemLanguage systemLanguage
		{
			get
			{
				string name = CultureInfo.CurrentUICulture.EnglishName;
				string lang = Environment.GetEnvironmentVariable("LANG");
				if (!string.IsNullOrEmpty(lang) && lang != "C" && !lang.StartsWith("C.") && lang != "POSIX")
				{
					try
					{
						name = CultureInfo.GetCultureInfo(lang.Split('.')[0].Replace('_', '-')).EnglishName;
					}
					catch (CultureNotFoundException)
					{
					}
				}
				foreach (SystemLanguage language in Enum.GetValues(typeof(SystemLanguage)))
				{
					if (name.StartsWith(language.ToString(), StringComparison.Ordinal))
					{
						return language;
					}
				}
				return name.StartsWith("Invariant") ? SystemLanguage.English : SystemLanguage.Unknown;
			}
		}

		public static void OpenURL(string a_url)
		{
			// Only logs the address here, while Unity opens it in the browser or a matching app.
			Debug.Log("OpenURL: " + a_url);
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			Engine.quitRequested = true;
		}

		public static void LoadLevel(string a_name)
		{
			Engine.QueueLoad(a_name);
		}

		public static AsyncOperation LoadLevelAsync(string a_name)
		{
			return Engine.QueueLoad(a_name);
		}
	}

	/// <summary>
	/// Kept as JSON in the data folder: loaded at the first call, written by Save.
	/// </summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_values;

		static string FilePath
		{
			// A JSON file here, while Unity keeps PlayerPrefs in a store of the platform, such as
			// the registry on Windows.
			get { return Path.Combine(Application.dataFolder, "PlayerPrefs.json"); }
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_values == null)
				{
					s_values = new Dictionary<string, object>();
					if (File.Exists(FilePath))
					{
						using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(FilePath)))
						{
							foreach (JsonProperty property in document.RootElement.EnumerateObject())
							{
								JsonElement value = property.Value;
								s_values[property.Name] = value.ValueKind == JsonValueKind.String ? value.GetString()
									: value.TryGetInt32(out int i) ? (object)i : (float)value.GetDouble();
							}
						}
					}
				}
				return s_values;
			}
		}

		internal static void Forget()
		{
			s_values = null;
		}

		public static string GetString(string a_key)
		{
			return GetString(a_key, string.Empty);
		}

		public static string GetString(string a_key, string a_default)
		{
			lock (Values)
			{
				return Values.TryGetValue(a_key, out object value) && value is string s ? s : a_default;
			}
		}

		public static int GetInt(string a_key)
		{
			return GetInt(a_key, 0);
		}

		public static int GetInt(string a_key, int a_default)
		{
			lock (Values)
			{
				return Values.TryGetValue(a_key, out object value) && value is int i ? i : a_default;
			}
		}

		public static float GetFloat(string a_key, float a_default)
		{
			lock (Values)
			{
				return Values.TryGetValue(a_key, out object value) && value is float f ? f : a_default;
			}
		}

		public static void SetString(string a_key, string a_value)
		{
			lock (Values)
			{
				Values[a_key] = a_value ?? string.Empty;
			}
		}

		public static void SetInt(string a_key, int a_value)
		{
			lock (Values)
			{
				Values[a_key] = a_value;
			}
		}

		public static void DeleteKey(string a_key)
		{
			lock (Values)
			{
				Values.Remove(a_key);
			}
		}

		public static void Save()
		{
			lock (Values)
			{
				Directory.CreateDirectory(Application.dataFolder);
				File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
			}
		}
	}

	public enum DeviceType
	{
		Unknown,
		Handheld,
		Console,
		Desktop
	}

	public static class SystemInfo
	{
		public static string deviceModel
		{
			get { return "Stand-in device"; }
		}

		public static DeviceType deviceType
		{
			// Fixed at Handheld on every machine here, while Unity reports the real kind of
			// device.
			get { return DeviceType.Handheld; }
		}

		public static string graphicsDeviceName
		{
			get { return "Stand-in renderer"; }
		}

		public static int graphicsDeviceID
		{
			get { return 0; }
		}

		public static int graphicsPixelFillrate
		{
			get { return -1; }
		}
	}

	public static class QualitySettings
	{
		public static string[] names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int s_level = 3;

		public static void SetQualityLevel(int a_index)
		{
			s_level = a_index;
		}
	}

	public static class RenderSettings
	{
		public static Color ambientLight = Color.grey;
	}

	public static class Gizmos
	{
		public static Color color;

		/// <summary>
		/// Draws nothing here, while Unity draws the cube in the Scene view.
		/// </summary>
		public static void DrawCube(Vector3 a_centre, Vector3 a_size)
		{
		}
	}

	public static class AudioListener
	{
		public static float volume = 1f;
	}
}
