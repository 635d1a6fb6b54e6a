// The start: does the engine's part. It registers the two scenes' builders and the prefabs, loads
// the first scene, then runs the player loop and turns typed commands into the user's taps.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Host
{
	static class Program
	{
		const string usage = "usage: Host --data DIR [--cloud DIR] [--user NAME] [--exoset URL]";

		static int Main(string[] a_args)
		{
			Dictionary<string, string> options = new Dictionary<string, string>();
			for (int i = 0; i + 1 < a_args.Length; i += 2)
			{
				options[a_args[i]] = a_args[i + 1];
			}
			if (!options.TryGetValue("--data", out string data) || a_args.Length % 2 != 0)
			{
				Console.Error.WriteLine(usage);
				return 2;
			}
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			Application.dataFolder = Path.GetFullPath(data);
			Directory.CreateDirectory(Application.dataFolder);
			string cloud = options.TryGetValue("--cloud", out string c) ? c : Path.Combine(Application.dataFolder, "cloud");
			StandIns.Start(Application.dataFolder, Path.GetFullPath(cloud), options.TryGetValue("--user", out string user) ? user : "Player");
			if (options.TryGetValue("--exoset", out string exoset))
			{
				SELROZA.Exoset.networkURL = exoset;
			}
			Scenes.Register();
			Engine.LoadScene(Scenes.first);
			new Session().Run(Console.In);
			PlayerPrefs.Save();
			return 0;
		}
	}

	/// <summary>
	/// The typed commands of a session, one a line.
	/// </summary>
	sealed class Session
	{
		readonly Stopwatch m_clock = Stopwatch.StartNew();
		double m_lastFrame;

		public void Run(TextReader a_input)
		{
			string line;
			while (!Engine.quitRequested && (line = a_input.ReadLine()) != null)
			{
				List<string> words = Split(line);
				if (words.Count == 0 || words[0].StartsWith("#"))
				{
					continue;
				}
				Debug.Log("> " + line.Trim());
				try
				{
					if (!Execute(words))
					{
						break;
					}
				}
				catch (Exception e)
				{
					Debug.Log("! " + e.Message);
				}
			}
		}

		/// <summary>
		/// Words split at spaces; a word in double quotes keeps its spaces.
		/// </summary>
		static List<string> Split(string a_line)
		{
			List<string> words = new List<string>();
			foreach (string part in a_line.Trim().Split('"'))
			{
				words.Add(part);
			}
			List<string> result = new List<string>();
			for (int i = 0; i < words.Count; i++)
			{
				if (i % 2 == 1)
				{
					result.Add(words[i]);
				}
				else
				{
					result.AddRange(words[i].Split(' ', StringSplitOptions.RemoveEmptyEntries));
				}
			}
			return result;
		}

		bool Execute(List<string> a_words)
		{
			switch (a_words[0])
			{
			case "frames":
				for (int i = int.Parse(a_words[1]); i > 0 && !Engine.quitRequested; i--)
				{
					Frame();
				}
				break;
			case "wait":
				double end = m_clock.Elapsed.TotalSeconds + double.Parse(a_words[1], CultureInfo.InvariantCulture);
				while (m_clock.Elapsed.TotalSeconds < end && !Engine.quitRequested)
				{
					Frame();
				}
				break;
			case "send":
				Send(Scene.Find(a_words[1]), a_words[2], a_words.Count > 3 ? Argument(a_words[3]) : null);
				break;
			case "press":
				UICamera.currentTouch = new UICamera.MouseOrTouch();
				Touch(a_words);
				UICamera.fallThrough.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
				break;
			case "drag":
				Vector3 from = Input.pointer;
				Touch(a_words);
				UICamera.fallThrough.SendMessage("OnDrag", Moved(Input.pointer - from), SendMessageOptions.DontRequireReceiver);
				break;
			case "release":
				Input.buttonDown = false;
				UICamera.fallThrough.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
				break;
			case "where":
				Vector3 point = Camera.main.WorldToScreenPoint(Scene.Find(a_words[1]).transform.position);
				Debug.Log("where " + a_words[1] + ": " + Mathf.RoundToInt(point.x) + " " + Mathf.RoundToInt(point.y));
				break;
			case "screen":
				Scene.Print();
				break;
			case "pause":
				Engine.Pause(true);
				break;
			case "resume":
				Engine.Pause(false);
				break;
			case "quit":
				return false;
			default:
				Debug.Log("! unknown command: " + a_words[0]);
				break;
			}
			return true;
		}

		static void Touch(List<string> a_words)
		{
			Input.pointer = new Vector3(float.Parse(a_words[1], CultureInfo.InvariantCulture), float.Parse(a_words[2], CultureInfo.InvariantCulture), 0f);
			Input.buttonDown = true;
			UICamera.lastTouchPosition = Input.pointer;
		}

		/// <summary>
		/// The touch moved by a_delta, as NGUI keeps it for the drag's receiver.
		/// </summary>
		static Vector2 Moved(Vector2 a_delta)
		{
			UICamera.currentTouch.delta = a_delta;
			UICamera.currentTouch.totalDelta += a_delta;
			return a_delta;
		}

		/// <summary>
		/// A number or a word.
		/// </summary>
		static object Argument(string a_word)
		{
			if (int.TryParse(a_word, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
			{
				return i;
			}
			if (float.TryParse(a_word, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
			{
				return f;
			}
			return a_word;
		}

		/// <summary>
		/// Only what a finger can do, on an object that takes touches (one with a collider): a
		/// button wired to that handler is clicked, as NGUI does - the object receives OnClick and
		/// its UIButtonMessage sends the handler on - or the object receives NGUI's touch event
		/// OnPress, OnDrag or OnClick. Anything else is refused.
		/// </summary>
		static void Send(GameObject a_target, string a_method, object a_argument)
		{
			bool wired = a_target.GetComponents<UIButtonMessage>().Any(b => b.functionName == a_method);
			Collider collider = a_target.GetComponent<Collider>();
			if (collider == null || !(wired || a_method == "OnPress" || a_method == "OnDrag" || a_method == "OnClick"))
			{
				Debug.Log("! " + a_target.name + " takes no " + a_method + " from a touch");
				return;
			}
			if (!collider.enabled)
			{
				Debug.Log("! " + a_target.name + " can't be pressed now");
				return;
			}
			if (wired || a_method == "OnClick")
			{
				a_target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			}
			else if (a_method == "OnDrag")
			{
				// A widget dragged sideways by a number of pixels, as by a finger.
				a_target.SendMessage(a_method, Moved(new Vector2(Convert.ToSingle(a_argument), 0f)), SendMessageOptions.RequireReceiver);
			}
			else
			{
				UICamera.currentTouch = new UICamera.MouseOrTouch();
				a_target.SendMessage(a_method, a_argument, SendMessageOptions.RequireReceiver);
			}
		}

		/// <summary>
		/// One frame, paced to Application.targetFrameRate; Time.deltaTime is the real time since
		/// the last.
		/// </summary>
		void Frame()
		{
			int target = Application.targetFrameRate;
			if (target > 0)
			{
				double wait = m_lastFrame + 1.0 / target - m_clock.Elapsed.TotalSeconds;
				if (wait > 0)
				{
					Thread.Sleep(TimeSpan.FromSeconds(wait));
				}
			}
			double now = m_clock.Elapsed.TotalSeconds;
			Engine.RunFrame((float)(now - m_lastFrame));
			m_lastFrame = now;
			Input.keysUp.Clear();
		}
	}
}
