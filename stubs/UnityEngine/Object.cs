// Stand-in for the game engine (UnityEngine): the object model - Object, GameObject, Component,
// Behaviour, MonoBehaviour - plain C#, enough for the game's scripts to run on. A destroyed object
// compares equal to null, as the engine's objects do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>
	/// A GameObject keeps its Transform first in its component list and registers itself as a scene
	/// root unless it is built as an asset; component lookups skip anything marked destroyed, while
	/// destruction, instantiation, activation changes and messages are handed on to Engine and
	/// Messaging.
	/// </summary>
	public class Object
	{
		string m_name = string.Empty;
		internal bool destroyed;

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		static bool IsNull(Object a_obj)
		{
			return ReferenceEquals(a_obj, null) || a_obj.destroyed;
		}

		public static bool operator ==(Object a_left, Object a_right)
		{
			bool leftNull = IsNull(a_left), rightNull = IsNull(a_right);
			if (leftNull || rightNull)
			{
				return leftNull && rightNull;
			}
			return ReferenceEquals(a_left, a_right);
		}

		public static bool operator !=(Object a_left, Object a_right)
		{
			return !(a_left == a_right);
		}

		public static implicit operator bool(Object a_obj)
		{
			return !IsNull(a_obj);
		}

		public override bool Equals(object a_other)
		{
			if (a_other == null)
			{
				return destroyed;
			}
			Object other = a_other as Object;
			return !ReferenceEquals(other, null) && this == other;
		}

		public override int GetHashCode()
		{
			return RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public static void Destroy(Object a_obj)
		{
			Engine.Destroy(a_obj, 0f);
		}

		public static void Destroy(Object a_obj, float a_delay)
		{
			Engine.Destroy(a_obj, a_delay);
		}

		public static void DestroyImmediate(Object a_obj)
		{
			Engine.DestroyNow(a_obj);
		}

		public static void DontDestroyOnLoad(Object a_obj)
		{
			GameObject go = (a_obj as GameObject) ?? (a_obj as Component)?.gameObject;
			if (!ReferenceEquals(go, null))
			{
				go.transform.root.gameObject.keepOnLoad = true;
			}
		}

		public static Object Instantiate(Object a_original)
		{
			return Engine.Instantiate(a_original, null, null);
		}

		public static Object Instantiate(Object a_original, Vector3 a_position, Quaternion a_rotation)
		{
			return Engine.Instantiate(a_original, a_position, a_rotation);
		}

		public static Object FindObjectOfType(Type a_type)
		{
			foreach (GameObject go in Engine.AllSceneObjects())
			{
				Component c = go.GetComponent(a_type);
				if (c != null)
				{
					return c;
				}
			}
			return null;
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal readonly bool isAsset;
		internal bool keepOnLoad;
		readonly Transform m_transform;
		bool m_active = true;

		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string a_name)
		{
			name = a_name;
			isAsset = Engine.buildingAssets > 0;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			components.Add(m_transform);
			if (!isAsset)
			{
				Engine.roots.Add(this);
			}
		}

		public GameObject(string a_name, params Type[] a_components) : this(a_name)
		{
			foreach (Type type in a_components)
			{
				AddComponent(type);
			}
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return m_active; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; !ReferenceEquals(t, null); t = t.m_parent)
				{
					if (!t.m_gameObject.m_active)
					{
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool a_value)
		{
			if (m_active == a_value)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			m_active = a_value;
			if (wasActive != activeInHierarchy)
			{
				Engine.HierarchyActivationChanged(this, !wasActive);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type a_type)
		{
			Component component = (Component)Activator.CreateInstance(a_type, true);
			component.m_gameObject = this;
			components.Add(component);
			Engine.ComponentAdded(component);
			return component;
		}

		public Component GetComponent(Type a_type)
		{
			foreach (Component c in components)
			{
				if (!c.destroyed && a_type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool a_includeInactive)
		{
			List<T> result = new List<T>();
			CollectComponents(this, a_includeInactive, result);
			return result.ToArray();
		}

		static void CollectComponents<T>(GameObject a_go, bool a_includeInactive, List<T> a_result)
		{
			if (!a_includeInactive && !a_go.activeInHierarchy)
			{
				return;
			}
			a_result.AddRange(a_go.GetComponents<T>());
			foreach (Transform child in a_go.transform.children.ToArray())
			{
				CollectComponents(child.gameObject, a_includeInactive, a_result);
			}
		}

		public void SendMessage(string a_methodName, SendMessageOptions a_options)
		{
			SendMessage(a_methodName, null, a_options);
		}

		public void SendMessage(string a_methodName, object a_value = null, SendMessageOptions a_options = SendMessageOptions.RequireReceiver)
		{
			if (!Messaging.Send(this, a_methodName, a_value) && a_options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + a_methodName + " has no receiver!");
			}
		}

		public void BroadcastMessage(string a_methodName, SendMessageOptions a_options)
		{
			BroadcastMessage(a_methodName, null, a_options);
		}

		public void BroadcastMessage(string a_methodName, object a_value = null, SendMessageOptions a_options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			foreach (GameObject go in Engine.SelfAndDescendants(this).ToArray())
			{
				received |= Messaging.Send(go, a_methodName, a_value);
			}
			if (!received && a_options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + a_methodName + " has no receiver!");
			}
		}

		/// <summary>
		/// An active object by name, or by a path of names ("Parent/Child"); a leading '/' asks for
		/// a root object.
		/// </summary>
		public static GameObject Find(string a_path)
		{
			bool fromRoot = a_path.StartsWith("/");
			string[] parts = a_path.Trim('/').Split('/');
			foreach (GameObject go in Engine.AllSceneObjects())
			{
				if (go.name != parts[parts.Length - 1] || !go.activeInHierarchy)
				{
					continue;
				}
				Transform t = go.transform;
				bool match = true;
				for (int i = parts.Length - 2; i >= 0 && match; i--)
				{
					t = t.parent;
					match = t != null && t.name == parts[i];
				}
				if (match && (!fromRoot || t.parent == null))
				{
					return go;
				}
			}
			return null;
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			get { return m_gameObject.transform; }
		}

		public override string name
		{
			get { return m_gameObject.name; }
			set { m_gameObject.name = value; }
		}

		public string tag
		{
			get { return m_gameObject.tag; }
			set { m_gameObject.tag = value; }
		}

		public Component GetComponent(Type a_type)
		{
			return m_gameObject.GetComponent(a_type);
		}

		public T GetComponent<T>()
		{
			return m_gameObject.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return m_gameObject.GetComponents<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_gameObject.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool a_includeInactive)
		{
			return m_gameObject.GetComponentsInChildren<T>(a_includeInactive);
		}

		public void SendMessage(string a_methodName, object a_value = null, SendMessageOptions a_options = SendMessageOptions.RequireReceiver)
		{
			m_gameObject.SendMessage(a_methodName, a_value, a_options);
		}

		public void SendMessage(string a_methodName, SendMessageOptions a_options)
		{
			m_gameObject.SendMessage(a_methodName, a_options);
		}

		public void BroadcastMessage(string a_methodName, object a_value = null, SendMessageOptions a_options = SendMessageOptions.RequireReceiver)
		{
			m_gameObject.BroadcastMessage(a_methodName, a_value, a_options);
		}

		public void BroadcastMessage(string a_methodName, SendMessageOptions a_options)
		{
			m_gameObject.BroadcastMessage(a_methodName, a_options);
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
				{
					return;
				}
				m_enabled = value;
				if (this is MonoBehaviour behaviour && behaviour.awoken && gameObject.activeInHierarchy)
				{
					Engine.Call(behaviour, value ? "OnEnable" : "OnDisable");
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		public static void print(object a_message)
		{
			Debug.Log(a_message);
		}

		public Coroutine StartCoroutine(IEnumerator a_routine)
		{
			return Engine.StartCoroutine(this, a_routine);
		}

		public Coroutine StartCoroutine(string a_methodName)
		{
			return StartCoroutine(a_methodName, null);
		}

		public Coroutine StartCoroutine(string a_methodName, object a_value)
		{
			var method = Messaging.Find(GetType(), a_methodName, a_value == null ? 0 : 1);
			object[] args = method.GetParameters().Length == 0 ? null : new object[] { a_value };
			return StartCoroutine((IEnumerator)method.Invoke(this, args));
		}
	}
}
