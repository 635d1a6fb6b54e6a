// Stand-in for NGUI, the UI toolkit: buttons, toggles, the UI camera's touch state, tables, scroll
// views and localized labels. The start feeds touches and clicks in as NGUI's messages (OnPress,
// OnDrag, OnClick).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	/// <summary>
	/// A disabled button's collider is off, so touches pass it by.
	/// </summary>
	public bool isEnabled
	{
		get
		{
			Collider c = collider;
			return enabled && (c == null || c.enabled);
		}
		set
		{
			Collider c = collider;
			if (c != null)
			{
				c.enabled = value;
			}
			else
			{
				enabled = value;
			}
		}
	}
}

public class UIImageButton : UIButton
{
}

/// <summary>
/// A click sends functionName, with the button as argument, to target (by default the button).
/// </summary>
public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	void OnClick()
	{
		if (enabled && !string.IsNullOrEmpty(functionName))
		{
			(target != null ? target : gameObject).SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class UIToggle : MonoBehaviour
{
	static readonly List<UIToggle> s_enabled = new List<UIToggle>();

	public int group;
	[SerializeField] bool m_value;

	/// <summary>
	/// Checking a toggle of a group unchecks the group's other enabled toggles.
	/// </summary>
	public bool value
	{
		get { return m_value; }
		set
		{
			m_value = value;
			if (value && group != 0)
			{
				foreach (UIToggle other in s_enabled.Where(t => t != this && t.group == group))
				{
					other.m_value = false;
				}
			}
		}
	}

	public bool isChecked
	{
		get { return value; }
		set { this.value = value; }
	}

	void OnEnable()
	{
		s_enabled.Add(this);
	}

	void OnDisable()
	{
		s_enabled.Remove(this);
	}

	/// <summary>
	/// A click toggles it, but the checked toggle of a group stays checked.
	/// </summary>
	void OnClick()
	{
		if (enabled && (group == 0 || !m_value))
		{
			value = !m_value;
		}
	}
}

/// <summary>
/// The touch state that the start sets as it hands touches on, and NGUI's message call.
/// </summary>
public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 delta;
		public Vector2 totalDelta;
	}

	/// <summary>
	/// Receives the touches that hit no widget.
	/// </summary>
	public static GameObject fallThrough;
	public static MouseOrTouch currentTouch = new MouseOrTouch();
	public static Vector2 lastTouchPosition;
	public static RaycastHit lastHit;

	public static void Notify(GameObject a_go, string a_funcName, object a_obj)
	{
		if (a_go != null && a_go.activeInHierarchy)
		{
			a_go.SendMessage(a_funcName, a_obj, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class UITable : MonoBehaviour
{
	public int columns;
	public Vector2 padding;

	/// <summary>
	/// Lays the active children out in name order, left to right and top down, columns to a row
	/// (0: all in one row); each column is as wide as its widest cell, each row as tall as its
	/// tallest, measured by their widgets.
	/// </summary>
	public void Reposition()
	{
		List<Transform> cells = transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).OrderBy(t => t.name, System.StringComparer.Ordinal).ToList();
		int count = Mathf.Max(1, (columns > 0) ? columns : cells.Count);
		Bounds[] bounds = new Bounds[cells.Count];
		float[] widths = new float[count];
		float[] heights = new float[(cells.Count + count - 1) / count];
		for (int i = 0; i < cells.Count; i++)
		{
			Bounds world = NGUIMath.CalculateAbsoluteWidgetBounds(cells[i]);
			Vector3 origin = cells[i].localPosition;
			bounds[i] = new Bounds(transform.InverseTransformPoint(world.center) - origin, Vector3.zero);
			bounds[i].Encapsulate(transform.InverseTransformPoint(world.min) - origin);
			bounds[i].Encapsulate(transform.InverseTransformPoint(world.max) - origin);
			widths[i % count] = Mathf.Max(widths[i % count], bounds[i].size.x);
			heights[i / count] = Mathf.Max(heights[i / count], bounds[i].size.y);
		}
		for (int i = 0; i < cells.Count; i++)
		{
			float x = padding.x, y = padding.y;
			for (int c = 0; c < i % count; c++)
			{
				x += widths[c] + padding.x * 2f;
			}
			for (int r = 0; r < i / count; r++)
			{
				y += heights[r] + padding.y * 2f;
			}
			cells[i].localPosition = new Vector3(x - bounds[i].min.x, -y - bounds[i].max.y, cells[i].localPosition.z);
		}
	}
}

/// <summary>
/// Drags move its content up and down; on release it springs back within its panel's clip
/// height.
/// </summary>
public class UIScrollView : MonoBehaviour
{
	float m_scrolled;

	public void ResetPosition()
	{
		Move(-m_scrolled);
	}

	public void Press(bool a_pressed)
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (!a_pressed && panel != null)
		{
			float content = NGUIMath.CalculateAbsoluteWidgetBounds(transform).size.y / transform.lossyScale.y;
			Move(Mathf.Clamp(m_scrolled, 0f, Mathf.Max(0f, content - panel.clipRange.w)) - m_scrolled);
		}
	}

	public void Drag()
	{
		if (enabled)
		{
			Move(UICamera.currentTouch.delta.y);
		}
	}

	void Move(float a_y)
	{
		transform.localPosition += new Vector3(0f, a_y, 0f);
		m_scrolled += a_y;
	}
}

/// <summary>
/// Hands the presses and drags on its object to scrollView.
/// </summary>
public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void OnPress(bool a_pressed)
	{
		if (enabled && scrollView != null)
		{
			scrollView.Press(a_pressed);
		}
	}

	void OnDrag(Vector2 a_delta)
	{
		if (enabled && scrollView != null)
		{
			scrollView.Drag();
		}
	}
}

/// <summary>
/// Its label shows key's text in the current language, from its first frame on.
/// </summary>
public class UILocalize : MonoBehaviour
{
	public string key;
	bool m_started;

	void Start()
	{
		m_started = true;
		OnEnable();
	}

	void OnEnable()
	{
		UILabel label = GetComponent<UILabel>();
		if (m_started && label != null && !string.IsNullOrEmpty(key))
		{
			label.text = Localization.Localize(key);
		}
	}
}
