// Stand-in for NGUI, the UI toolkit: its tweens of alpha, position and scale, which run over the
// frames and, when finished, send callWhenFinished to eventReceiver.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut
	}

	public Method method;
	public float duration = 1f;
	public float delay;
	public GameObject eventReceiver;
	public string callWhenFinished;
	float m_elapsed;
	bool m_running;

	/// <summary>
	/// The object's tween of that kind (added if missing) starts afresh, with no receiver: the
	/// caller sets it, and the finish comes in a later Update even for no duration.
	/// </summary>
	protected static T Begin<T>(GameObject a_go, float a_duration) where T : UITweener
	{
		T tween = a_go.GetComponent<T>();
		if (tween == null)
		{
			tween = a_go.AddComponent<T>();
		}
		tween.duration = a_duration;
		tween.eventReceiver = null;
		tween.callWhenFinished = null;
		tween.m_elapsed = 0f;
		tween.m_running = true;
		tween.enabled = true;
		return tween;
	}

	void Update()
	{
		if (!m_running)
		{
			return;
		}
		m_elapsed += Time.deltaTime;
		if (m_elapsed < delay)
		{
			return;
		}
		float f = (duration > 0f) ? Mathf.Clamp01((m_elapsed - delay) / duration) : 1f;
		Sample(Ease(f));
		if (f >= 1f)
		{
			m_running = false;
			enabled = false;
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			{
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	float Ease(float f)
	{
		switch (method)
		{
		case Method.EaseIn:
			return f * f;
		case Method.EaseOut:
			return f * (2f - f);
		case Method.EaseInOut:
			return f * f * (3f - 2f * f);
		default:
			return f;
		}
	}

	protected abstract void Sample(float a_factor);
}

/// <summary>
/// Fades the widget on its object, or else the panel there (and so the panel's widgets).
/// </summary>
public class TweenAlpha : UITweener
{
	float m_from;
	float m_to;

	public float alpha
	{
		get
		{
			UIWidget widget = GetComponent<UIWidget>();
			UIPanel panel = GetComponent<UIPanel>();
			return (widget != null) ? widget.alpha : (panel != null) ? panel.alpha : 1f;
		}
		set
		{
			UIWidget widget = GetComponent<UIWidget>();
			UIPanel panel = GetComponent<UIPanel>();
			if (widget != null)
			{
				widget.alpha = value;
			}
			else if (panel != null)
			{
				panel.alpha = value;
			}
		}
	}

	public static TweenAlpha Begin(GameObject a_go, float a_duration, float a_alpha)
	{
		TweenAlpha tween = Begin<TweenAlpha>(a_go, a_duration);
		tween.m_from = tween.alpha;
		tween.m_to = a_alpha;
		return tween;
	}

	protected override void Sample(float a_factor)
	{
		alpha = Mathf.Lerp(m_from, m_to, a_factor);
	}
}

public class TweenPosition : UITweener
{
	Vector3 m_from;
	Vector3 m_to;

	public static TweenPosition Begin(GameObject a_go, float a_duration, Vector3 a_localPosition)
	{
		TweenPosition tween = Begin<TweenPosition>(a_go, a_duration);
		tween.m_from = a_go.transform.localPosition;
		tween.m_to = a_localPosition;
		return tween;
	}

	protected override void Sample(float a_factor)
	{
		transform.localPosition = Vector3.Lerp(m_from, m_to, a_factor);
	}
}

public class TweenScale : UITweener
{
	Vector3 m_from;
	Vector3 m_to;

	public static TweenScale Begin(GameObject a_go, float a_duration, Vector3 a_scale)
	{
		TweenScale tween = Begin<TweenScale>(a_go, a_duration);
		tween.m_from = a_go.transform.localScale;
		tween.m_to = a_scale;
		return tween;
	}

	protected override void Sample(float a_factor)
	{
		transform.localScale = Vector3.Lerp(m_from, m_to, a_factor);
	}
}
