// Stand-in for NGUI, the UI toolkit: the widgets (labels, sprites, textures), their fonts and
// atlases, panels and roots. Nothing is drawn; sizes, colours, alphas and texts are kept, and a
// font measures text as glyphs half as wide as its line is high.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;

	public float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	public virtual void MakePixelPerfect()
	{
		Vector3 p = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
	}
}

public class UILabel : UIWidget
{
	public string text = string.Empty;
	public UIFont bitmapFont;

	public UIFont font
	{
		get { return bitmapFont; }
		set { bitmapFont = value; }
	}

	/// <summary>
	/// Takes the size of its text, unwrapped.
	/// </summary>
	public void AssumeNaturalSize()
	{
		if (bitmapFont != null)
		{
			Vector2 size = bitmapFont.CalculatePrintedSize(text) * bitmapFont.pixelSize;
			width = Mathf.CeilToInt(size.x);
			height = Mathf.CeilToInt(size.y);
		}
	}

	/// <summary>
	/// Keeps its width and takes the height of its text wrapped to it.
	/// </summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (bitmapFont != null)
		{
			NGUIText.current.lineWidth = (int)(width / bitmapFont.pixelSize);
			NGUIText.current.lineHeight = int.MaxValue;
			bitmapFont.WrapText(text, out string wrapped);
			height = Mathf.CeilToInt(bitmapFont.CalculatePrintedSize(wrapped).y * bitmapFont.pixelSize);
		}
	}
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;
	public Vector4 border;
	public float fillAmount = 1f;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
	public Material material;
	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}

/// <summary>
/// A reference atlas stands for its replacement, which sprites then draw from.
/// </summary>
public class UIAtlas : MonoBehaviour
{
	public UIAtlas replacement;
	[SerializeField] internal float m_pixelSize = 1f;

	public float pixelSize
	{
		get { return (replacement != null) ? replacement.pixelSize : m_pixelSize; }
	}
}

public class UIFont : MonoBehaviour
{
	public float pixelSize = 1f;
	internal int size = 20;

	public Vector2 CalculatePrintedSize(string a_text)
	{
		string[] lines = a_text.Split('\n');
		int longest = 0;
		foreach (string line in lines)
		{
			longest = Mathf.Max(longest, line.Length);
		}
		return new Vector2(longest * size / 2f, lines.Length * size);
	}

	/// <summary>
	/// Wraps at spaces to NGUIText.current's lineWidth, keeping the lines that fit in its
	/// lineHeight; false when some did not fit.
	/// </summary>
	public bool WrapText(string a_text, out string a_wrapped)
	{
		int perLine = Mathf.Max(1, NGUIText.current.lineWidth * 2 / size);
		int maxLines = Mathf.Max(1, NGUIText.current.lineHeight / size);
		List<string> lines = new List<string>();
		foreach (string paragraph in a_text.Split('\n'))
		{
			string line = string.Empty;
			foreach (string word in paragraph.Split(' '))
			{
				if (line.Length > 0 && line.Length + 1 + word.Length > perLine)
				{
					lines.Add(line);
					line = word;
				}
				else
				{
					line = (line.Length > 0) ? line + " " + word : word;
				}
			}
			lines.Add(line);
		}
		bool fits = lines.Count <= maxLines;
		a_wrapped = string.Join("\n", fits ? lines : lines.GetRange(0, maxLines));
		return fits;
	}
}

/// <summary>
/// The settings that fonts wrap text by.
/// </summary>
public class NGUIText
{
	public static readonly NGUIText current = new NGUIText();

	public int lineWidth;
	public int lineHeight;
}

public static class UIDrawCall
{
	public enum Clipping
	{
		None,
		AlphaClip,
		SoftClip
	}
}

public class UIPanel : MonoBehaviour
{
	public float alpha = 1f;
	public UIDrawCall.Clipping clipping;
	public Vector4 clipRange;

	/// <summary>
	/// The panel that a_transform's widgets belong to: on it or above it.
	/// </summary>
	public static UIPanel Find(Transform a_transform)
	{
		return NGUITools.FindInParents<UIPanel>(a_transform.gameObject);
	}
}

/// <summary>
/// A UI of a fixed height, scaled to fill the screen.
/// </summary>
public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;

	public int activeHeight
	{
		get { return manualHeight; }
	}
}

public class UIAnchor : MonoBehaviour
{
}
