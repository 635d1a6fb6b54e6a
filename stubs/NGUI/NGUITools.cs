// Stand-in for NGUI, the UI toolkit: its helpers for objects (NGUITools) and widget geometry
// (NGUIMath).
using UnityEngine;

public static class NGUITools
{
	/// <summary>
	/// Kept in the player's preferences; full volume until set.
	/// </summary>
	public static float soundVolume
	{
		get { return PlayerPrefs.GetFloat("Sound", 1f); }
	}

	/// <summary>
	/// A copy of a_prefab under a_parent, at its origin, unrotated and unscaled, on its layer.
	/// </summary>
	public static GameObject AddChild(GameObject a_parent, GameObject a_prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(a_prefab);
		go.transform.SetParent(a_parent.transform, false);
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		go.layer = a_parent.layer;
		return go;
	}

	/// <summary>
	/// The component on a_go or else on the nearest object above it.
	/// </summary>
	public static T FindInParents<T>(GameObject a_go) where T : Component
	{
		for (Transform t = a_go.transform; t != null; t = t.parent)
		{
			T component = t.GetComponent<T>();
			if (component != null)
			{
				return component;
			}
		}
		return null;
	}
}

public static class NGUIMath
{
	/// <summary>
	/// The world box around the active widgets at and below a_transform.
	/// </summary>
	public static Bounds CalculateAbsoluteWidgetBounds(Transform a_transform)
	{
		UIWidget[] widgets = a_transform.GetComponentsInChildren<UIWidget>();
		Bounds bounds = new Bounds((widgets.Length > 0) ? widgets[0].transform.position : a_transform.position, Vector3.zero);
		foreach (UIWidget widget in widgets)
		{
			for (int corner = 0; corner < 4; corner++)
			{
				float x = ((corner & 1) == 0 ? -0.5f : 0.5f) * widget.width;
				float y = ((corner & 2) == 0 ? -0.5f : 0.5f) * widget.height;
				bounds.Encapsulate(widget.transform.TransformPoint(new Vector3(x, y, 0f)));
			}
		}
		return bounds;
	}
}
