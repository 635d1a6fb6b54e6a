// Stand-in for iTween, the movement library: MoveTo, ValueTo and ColorTo as components that run
// over the frames, sending "onupdate" (with the current value) and "oncomplete" to their targets
// (by default the moved object).
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear,
		easeInCubic,
		easeOutCubic,
		easeInOutCubic
	}

	string m_method;
	Hashtable m_args;
	object m_from;
	object m_to;
	float m_time;
	float m_elapsed;

	/// <summary>
	/// To the world "position", in "time" seconds or at "speed" units a second.
	/// </summary>
	public static void MoveTo(GameObject a_target, Hashtable a_args)
	{
		Launch(a_target, "move", a_args);
	}

	/// <summary>
	/// Only "onupdate" sees the value, which runs "from" to "to".
	/// </summary>
	public static void ValueTo(GameObject a_target, Hashtable a_args)
	{
		Launch(a_target, "value", a_args);
	}

	/// <summary>
	/// The light's colour to "color".
	/// </summary>
	public static void ColorTo(GameObject a_target, Hashtable a_args)
	{
		Launch(a_target, "color", a_args);
	}

	/// <summary>
	/// A new tween replaces the one of the same kind running on that object.
	/// </summary>
	static void Launch(GameObject a_target, string a_method, Hashtable a_args)
	{
		foreach (iTween other in a_target.GetComponents<iTween>())
		{
			if (other.m_method == a_method)
			{
				other.Dispose();
			}
		}
		iTween tween = a_target.AddComponent<iTween>();
		tween.m_method = a_method;
		tween.m_args = a_args;
	}

	public static void Stop(GameObject a_target, bool a_includeChildren)
	{
		foreach (iTween tween in a_includeChildren ? a_target.GetComponentsInChildren<iTween>(true) : a_target.GetComponents<iTween>())
		{
			tween.Dispose();
		}
	}

	public static void StopByName(string a_name)
	{
		foreach (GameObject go in Engine.AllSceneObjects())
		{
			foreach (iTween tween in go.GetComponents<iTween>())
			{
				if (a_name.Equals(tween.m_args["name"]))
				{
					tween.Dispose();
				}
			}
		}
	}

	void Start()
	{
		switch (m_method)
		{
		case "move":
			m_from = transform.position;
			m_to = (Vector3)m_args["position"];
			break;
		case "color":
			m_from = light.color;
			m_to = (Color)m_args["color"];
			break;
		default:
			m_from = Convert.ToSingle(m_args["from"]);
			m_to = Convert.ToSingle(m_args["to"]);
			break;
		}
		m_time = m_args.ContainsKey("speed") ? Vector3.Distance((Vector3)m_from, (Vector3)m_to) / Convert.ToSingle(m_args["speed"])
			: m_args.ContainsKey("time") ? Convert.ToSingle(m_args["time"]) : 1f;
	}

	void Update()
	{
		m_elapsed += Time.deltaTime;
		float t = (m_time > 0f) ? Mathf.Clamp01(m_elapsed / m_time) : 1f;
		float f = Ease(t);
		object value;
		switch (m_from)
		{
		case Vector3 position:
			transform.position = Vector3.Lerp(position, (Vector3)m_to, f);
			value = transform.position;
			break;
		case Color colour:
			light.color = Color.Lerp(colour, (Color)m_to, f);
			value = light.color;
			break;
		default:
			value = Mathf.Lerp((float)m_from, (float)m_to, f);
			break;
		}
		Send("onupdate", value);
		if (t >= 1f)
		{
			Dispose();
			Send("oncomplete", null);
		}
	}

	float Ease(float t)
	{
		switch (m_args["easetype"] is EaseType ease ? ease : EaseType.linear)
		{
		case EaseType.easeInCubic:
			return t * t * t;
		case EaseType.easeOutCubic:
			return 1f - (1f - t) * (1f - t) * (1f - t);
		case EaseType.easeInOutCubic:
			return (t < 0.5f) ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
		default:
			return t;
		}
	}

	void Send(string a_key, object a_value)
	{
		if (m_args[a_key] is string method)
		{
			GameObject target = (m_args[a_key + "target"] as GameObject) ?? gameObject;
			target.SendMessage(method, a_value, SendMessageOptions.DontRequireReceiver);
		}
	}

	void Dispose()
	{
		enabled = false;
		Destroy(this);
	}
}
