// Stand-in for the game engine (UnityEngine): the camera's projection, and what stands for the
// renderer and sound - materials, textures, lights, particles, audio - which keep their state and
// draw or play nothing. Resources.Load reads the files under src/Resources (copied beside the
// program) and the prefabs that the start registers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum RenderingPath
	{
		UsePlayerSettings,
		VertexLit,
		Forward,
		DeferredLighting
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float depth;
		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;

		public static Camera main
		{
			get
			{
				return Engine.AllSceneObjects()
					.Where(go => go.activeInHierarchy && go.tag == "MainCamera")
					.Select(go => go.GetComponent<Camera>())
					.FirstOrDefault(c => c != null && c.enabled);
			}
		}

		public float aspect
		{
			get { return (float)Screen.width / Screen.height; }
		}

		public Ray ScreenPointToRay(Vector3 a_point)
		{
			float x = 2f * a_point.x / Screen.width - 1f;
			float y = 2f * a_point.y / Screen.height - 1f;
			Transform t = transform;
			if (orthographic)
			{
				Vector3 origin = t.position + t.right * (x * orthographicSize * aspect) + t.up * (y * orthographicSize);
				// In this stub both kinds of ray start at the camera's position; Unity starts them
				// on the near clip plane.
				return new Ray(origin, t.forward);
			}
			float tan = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
			Vector3 local = new Vector3(x * tan * aspect, y * tan, 1f);
			return new Ray(t.position, t.rotation * local);
		}

		/// <summary>
		/// Pixels from the bottom left, and the distance in front of the camera as z.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 a_position)
		{
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (a_position - t.position);
			float x, y;
			if (orthographic)
			{
				x = local.x / (orthographicSize * aspect);
				y = local.y / orthographicSize;
			}
			else
			{
				float tan = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
				x = local.x / (local.z * tan * aspect);
				y = local.y / (local.z * tan);
			}
			return new Vector3((x + 1f) / 2f * Screen.width, (y + 1f) / 2f * Screen.height, local.z);
		}
	}

	public class Shader : Object
	{
		public static Shader Find(string a_name)
		{
			// Unity returns null for a shader name it does not know; this stub always returns a
			// new shader with that name.
			return new Shader { name = a_name };
		}
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;
		internal readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Material(Shader a_shader)
		{
			shader = a_shader;
		}

		public Material(Material a_source)
		{
			// Unlike Unity's copy, this copies only shader, colour and main texture, leaving the
			// properties set through SetFloat or SetTexture behind.
			shader = a_source.shader;
			color = a_source.color;
			mainTexture = a_source.mainTexture;
		}

		public void SetFloat(string a_name, float a_value)
		{
			properties[a_name] = a_value;
		}

		public void SetTexture(string a_name, Texture a_value)
		{
			properties[a_name] = a_value;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		/// <summary>
		/// A plain shared field here, whereas Unity's renderer.material getter hands back a
		/// per-renderer copy.
		/// </summary>
		public Material material;
	}

	public class Texture : Object
	{
		public int width;
		public int height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int a_width, int a_height)
		{
			width = a_width;
			height = a_height;
		}

		/// <summary>
		/// Takes a PNG's size from its header; the picture is not drawn.
		/// </summary>
		public bool LoadImage(byte[] a_data)
		{
			// Unity also decodes JPG data; here anything without the PNG signature, a JPG from
			// Resources.Load included, gives 8 by 8 and false.
			if (a_data == null || a_data.Length < 24 || a_data[1] != 'P' || a_data[2] != 'N' || a_data[3] != 'G')
			{
				width = height = 8;
				return false;
			}
			width = (a_data[16] << 24) | (a_data[17] << 16) | (a_data[18] << 8) | a_data[19];
			height = (a_data[20] << 24) | (a_data[21] << 16) | (a_data[22] << 8) | a_data[23];
			return true;
		}
	}

	public class TextAsset : Object
	{
		internal byte[] data;

		public string text
		{
			get { return System.Text.Encoding.UTF8.GetString(data); }
		}

		public byte[] bytes
		{
			get { return data; }
		}

		public override string ToString()
		{
			return text;
		}
	}

	public class AudioClip : Object
	{
	}

	/// <summary>
	/// There is no sound device: its sounds play to no one.
	/// </summary>
	public class AudioSource : Behaviour
	{
		public float pitch = 1f;

		public void Play()
		{
		}

		public void PlayOneShot(AudioClip a_clip, float a_volume)
		{
		}
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
		public Color color = Color.white;
	}

	/// <summary>
	/// Nothing is drawn: its particles are seen by no one.
	/// </summary>
	public class ParticleSystem : Component
	{
		public void Play()
		{
		}
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_registered = new Dictionary<string, Object>();

		/// <summary>
		/// src/Resources, which the build copies beside the program.
		/// </summary>
		internal static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

		internal static void Register(string a_path, Object a_asset)
		{
			s_registered[a_path] = a_asset;
		}

		public static Object Load(string a_path)
		{
			return Load(a_path, typeof(Object));
		}

		public static Object Load(string a_path, Type a_type)
		{
			if (s_registered.TryGetValue(a_path, out Object asset))
			{
				if (asset is GameObject go && typeof(Component).IsAssignableFrom(a_type))
				{
					return go.GetComponent(a_type);
				}
				return a_type.IsInstanceOfType(asset) ? asset : null;
			}
			string directory = Path.GetDirectoryName(Path.Combine(root, a_path));
			if (!Directory.Exists(directory))
			{
				return null;
			}
			string file = Directory.GetFiles(directory, Path.GetFileName(a_path) + ".*").OrderBy(f => f).FirstOrDefault();
			if (file == null)
			{
				return null;
			}
			byte[] data = File.ReadAllBytes(file);
			string extension = Path.GetExtension(file).ToLowerInvariant();
			Object loaded;
			if (extension == ".png" || extension == ".jpg")
			{
				Texture2D texture = new Texture2D(2, 2);
				texture.LoadImage(data);
				loaded = texture;
			}
			else
			{
				loaded = new TextAsset { data = data };
			}
			loaded.name = Path.GetFileName(a_path);
			return a_type.IsInstanceOfType(loaded) ? loaded : null;
		}

		public static T Load<T>(string a_path) where T : Object
		{
			return (T)Load(a_path, typeof(T));
		}
	}
}
