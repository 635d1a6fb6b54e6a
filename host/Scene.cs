// The start's view of the scene: objects by path, and what the screen shows.
using System;
using System.Linq;
using UnityEngine;

namespace Host
{
	static class Scene
	{
		/// <summary>
		/// A path's names match an object and its parents upwards; a name matches an object named
		/// so, or one whose name holds it in brackets, as the games list's "Item 0003 (game:...)".
		/// "PATH#N" is the Nth of the objects that match.
		/// </summary>
		public static GameObject TryFind(string a_path)
		{
			string[] parts = a_path.Split('#');
			string[] names = parts[0].Trim('/').Split('/');
			int index = (parts.Length > 1) ? int.Parse(parts[1]) - 1 : 0;
			return Engine.AllSceneObjects().Where(go => go.activeInHierarchy && Matches(go.transform, names)).Skip(index).FirstOrDefault();
		}

		public static GameObject Find(string a_path)
		{
			return TryFind(a_path) ?? throw new ArgumentException("nothing active at " + a_path);
		}

		static bool Matches(Transform a_transform, string[] a_names)
		{
			Transform t = a_transform;
			for (int i = a_names.Length - 1; i >= 0; i--, t = t.parent)
			{
				if (t == null || !(t.name.Trim() == a_names[i] || t.name.Contains("(" + a_names[i].Trim('(', ')') + ")")))
				{
					return false;
				}
			}
			return true;
		}

		public static string PathOf(Transform a_transform)
		{
			return a_transform.parent == null ? a_transform.name : PathOf(a_transform.parent) + "/" + a_transform.name;
		}

		/// <summary>
		/// Every camera that is on, every open panel, and every label that shows text.
		/// </summary>
		public static void Print()
		{
			foreach (GameObject go in Engine.AllSceneObjects().Where(go => go.activeInHierarchy))
			{
				Camera camera = go.GetComponent<Camera>();
				if (camera != null && camera.enabled)
				{
					Debug.Log("camera " + PathOf(go.transform));
				}
				UIPanel panel = go.GetComponent<UIPanel>();
				if (panel != null && panel.alpha > 0.01f)
				{
					Debug.Log("panel " + PathOf(go.transform));
				}
				UILabel label = go.GetComponent<UILabel>();
				if (label != null && label.enabled && !string.IsNullOrEmpty(label.text) && Visible(label))
				{
					Debug.Log("label " + PathOf(go.transform) + ": " + label.text);
				}
			}
		}

		static bool Visible(UILabel a_label)
		{
			UIPanel panel = NGUITools.FindInParents<UIPanel>(a_label.gameObject);
			return a_label.alpha > 0.01f && (panel == null || panel.alpha > 0.01f);
		}
	}
}
