// Stand-in for the game engine (UnityEngine): the player loop that the engine runs - Awake,
// OnEnable, Start, Update, LateUpdate, FixedUpdate with the physics step, coroutines, deferred
// Destroy, scene loads through the scene builders that the start registers - and the engine's
// message calls by method name. Not the engine's API: the start (host/) drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity's Coroutine, this one does not derive from YieldInstruction.
	/// </summary>
	public sealed class Coroutine
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		internal bool done;
		internal int resumeFrame;
		internal float resumeTime;
		internal object waitingOn;
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float a_seconds)
		{
			seconds = a_seconds;
		}
	}

	/// <summary>
	/// Only isDone and progress are kept; Unity's AsyncOperation also has allowSceneActivation and
	/// priority, which this stub lacks.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_done;
		internal float m_progress;

		public bool isDone
		{
			get { return m_done; }
		}

		public float progress
		{
			get { return m_progress; }
		}
	}

	/// <summary>
	/// Calls a behaviour's method by name, as the engine does for its messages and SendMessage.
	/// </summary>
	static class Messaging
	{
		static readonly Dictionary<(Type, string, int), MethodInfo> s_cache = new Dictionary<(Type, string, int), MethodInfo>();

		/// <summary>
		/// The most derived method of that name with no parameter or one, private ones of base
		/// classes too; a_argCount says which form is preferred.
		/// </summary>
		internal static MethodInfo Find(Type a_type, string a_name, int a_argCount)
		{
			var key = (a_type, a_name, a_argCount);
			lock (s_cache)
			{
				if (s_cache.TryGetValue(key, out MethodInfo cached))
				{
					return cached;
				}
				MethodInfo found = null;
				for (Type t = a_type; t != null && found == null; t = t.BaseType)
				{
					var candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == a_name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
						.OrderBy(m => m.GetParameters().Length == a_argCount ? 0 : 1)
						.ToList();
					found = candidates.FirstOrDefault();
				}
				s_cache[key] = found;
				return found;
			}
		}

		internal static bool Invoke(MonoBehaviour a_behaviour, string a_name, object a_value, bool a_hasValue)
		{
			MethodInfo method = Find(a_behaviour.GetType(), a_name, a_hasValue ? 1 : 0);
			if (method == null)
			{
				return false;
			}
			ParameterInfo[] parameters = method.GetParameters();
			object[] args = null;
			if (parameters.Length == 1)
			{
				object value = a_value;
				if (value != null && !parameters[0].ParameterType.IsInstanceOfType(value) && value is IConvertible)
				{
					value = Convert.ChangeType(value, parameters[0].ParameterType);
				}
				args = new object[] { value };
			}
			try
			{
				object result = method.Invoke(a_behaviour, args);
				if (result is IEnumerator routine)
				{
					a_behaviour.StartCoroutine(routine);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		/// <summary>
		/// Every enabled or disabled behaviour on an active object that has the method receives it.
		/// </summary>
		internal static bool Send(GameObject a_go, string a_name, object a_value)
		{
			if (!a_go.activeInHierarchy || a_go.destroyed)
			{
				return false;
			}
			bool received = false;
			foreach (MonoBehaviour behaviour in a_go.components.OfType<MonoBehaviour>().ToArray())
			{
				if (!behaviour.destroyed)
				{
					received |= Invoke(behaviour, a_name, a_value, a_value != null);
				}
			}
			return received;
		}
	}

	internal static class Engine
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static int buildingAssets;
		static int s_deferAwake;
		static readonly List<MonoBehaviour> s_pendingAwake = new List<MonoBehaviour>();
		static readonly List<(Object obj, float time)> s_destroyQueue = new List<(Object, float)>();
		static readonly Dictionary<string, Action> s_sceneBuilders = new Dictionary<string, Action>();
		static readonly List<(string scene, AsyncOperation operation)> s_pendingLoads = new List<(string, AsyncOperation)>();
		static float s_fixedAccumulator;
		internal const float fixedDeltaTime = 0.02f;
		internal static bool quitRequested;
		internal static Thread mainThread;

		#region Scene objects

		internal static IEnumerable<GameObject> SelfAndDescendants(GameObject a_go)
		{
			yield return a_go;
			foreach (Transform child in a_go.transform.children.ToArray())
			{
				foreach (GameObject go in SelfAndDescendants(child.gameObject))
				{
					yield return go;
				}
			}
		}

		internal static List<GameObject> AllSceneObjects()
		{
			List<GameObject> result = new List<GameObject>();
			foreach (GameObject root in roots.ToArray())
			{
				if (!root.destroyed)
				{
					result.AddRange(SelfAndDescendants(root).Where(go => !go.destroyed));
				}
			}
			return result;
		}

		/// <summary>
		/// While assets are built (prefabs that the start registers), new objects stay out of the
		/// scene: no engine calls, not found by GameObject.Find.
		/// </summary>
		internal static IDisposable BuildAssets()
		{
			buildingAssets++;
			return new Scope(() => buildingAssets--);
		}

		sealed class Scope : IDisposable
		{
			readonly Action m_onDispose;

			public Scope(Action a_onDispose)
			{
				m_onDispose = a_onDispose;
			}

			public void Dispose()
			{
				m_onDispose();
			}
		}

		#endregion

		#region Lifecycle

		internal static void Call(MonoBehaviour a_behaviour, string a_name)
		{
			Messaging.Invoke(a_behaviour, a_name, null, false);
		}

		internal static void ComponentAdded(Component a_component)
		{
			if (a_component is MonoBehaviour behaviour && !a_component.gameObject.isAsset)
			{
				behaviours.Add(behaviour);
				if (s_deferAwake > 0)
				{
					s_pendingAwake.Add(behaviour);
				}
				else if (behaviour.gameObject.activeInHierarchy)
				{
					Wake(behaviour);
				}
			}
		}

		static void Wake(MonoBehaviour a_behaviour)
		{
			if (a_behaviour.destroyed || !a_behaviour.gameObject.activeInHierarchy)
			{
				return;
			}
			if (!a_behaviour.awoken)
			{
				a_behaviour.awoken = true;
				Call(a_behaviour, "Awake");
			}
			if (a_behaviour.enabled && !a_behaviour.destroyed)
			{
				Call(a_behaviour, "OnEnable");
			}
		}

		/// <summary>
		/// Awake and OnEnable wait until the whole set of objects is built, as when the engine
		/// loads a scene or instantiates a prefab.
		/// </summary>
		static void Deferred(Action a_build)
		{
			s_deferAwake++;
			try
			{
				a_build();
			}
			finally
			{
				s_deferAwake--;
			}
			if (s_deferAwake == 0)
			{
				MonoBehaviour[] pending = s_pendingAwake.ToArray();
				s_pendingAwake.Clear();
				foreach (MonoBehaviour behaviour in pending)
				{
					Wake(behaviour);
				}
			}
		}

		internal static void HierarchyActivationChanged(GameObject a_go, bool a_active)
		{
			foreach (GameObject go in SelfAndDescendants(a_go).ToArray())
			{
				if (a_active && !go.activeInHierarchy)
				{
					continue;
				}
				foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().ToArray())
				{
					if (go.isAsset || behaviour.destroyed)
					{
						continue;
					}
					if (a_active)
					{
						if (s_deferAwake > 0)
						{
							if (!s_pendingAwake.Contains(behaviour))
							{
								s_pendingAwake.Add(behaviour);
							}
						}
						else
						{
							Wake(behaviour);
						}
					}
					else
					{
						if (behaviour.awoken && behaviour.enabled)
						{
							Call(behaviour, "OnDisable");
						}
						foreach (Coroutine routine in behaviour.coroutines.ToArray())
						{
							StopCoroutine(routine);
						}
					}
				}
			}
		}

		#endregion

		#region Instantiate

		internal static Object Instantiate(Object a_original, Vector3? a_position, Quaternion? a_rotation)
		{
			GameObject source = (a_original as GameObject) ?? ((Component)a_original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = null;
			Deferred(() =>
			{
				clone = CloneObjects(source, null, map);
				clone.name = source.name + "(Clone)";
				if (a_position.HasValue)
				{
					clone.transform.position = a_position.Value;
					clone.transform.rotation = a_rotation.Value;
				}
				foreach (var pair in map.ToArray())
				{
					if (pair.Key is Component original && !(original is Transform))
					{
						CopyFields(original, (Component)pair.Value, map);
					}
				}
			});
			return (a_original is GameObject) ? clone : map[a_original];
		}

		static GameObject CloneObjects(GameObject a_source, Transform a_parent, Dictionary<Object, Object> a_map)
		{
			GameObject clone = new GameObject(a_source.name);
			clone.layer = a_source.layer;
			clone.tag = a_source.tag;
			if (!a_source.activeSelf)
			{
				clone.SetActive(false);
			}
			a_map[a_source] = clone;
			a_map[a_source.transform] = clone.transform;
			if (a_parent != null)
			{
				clone.transform.SetParent(a_parent, false);
			}
			clone.transform.localPosition = a_source.transform.localPosition;
			clone.transform.localRotation = a_source.transform.localRotation;
			clone.transform.localScale = a_source.transform.localScale;
			foreach (Component component in a_source.components.ToArray())
			{
				if (!(component is Transform) && !component.destroyed)
				{
					Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
					copy.m_gameObject = clone;
					a_map[component] = copy;
				}
			}
			foreach (Transform child in a_source.transform.children.ToArray())
			{
				CloneObjects(child.gameObject, clone.transform, a_map);
			}
			// Components join their object only once all are made, so that Awake sees them all.
			foreach (Component component in a_source.components.ToArray())
			{
				if (a_map.TryGetValue(component, out Object copy) && !(copy is Transform))
				{
					clone.components.Add((Component)copy);
					ComponentAdded((Component)copy);
				}
			}
			return clone;
		}

		/// <summary>
		/// What the engine serializes is copied: public fields and [SerializeField] ones, with the
		/// references into the cloned hierarchy pointing into the clone; lists and arrays are new.
		/// </summary>
		static void CopyFields(Component a_source, Component a_target, Dictionary<Object, Object> a_map)
		{
			for (Type t = a_source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.IsInitOnly || field.IsNotSerialized || (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null))
					{
						continue;
					}
					field.SetValue(a_target, CopyValue(field.GetValue(a_source), a_map));
				}
			}
			if (a_source is Behaviour sourceBehaviour)
			{
				typeof(Behaviour).GetField("m_enabled", BindingFlags.Instance | BindingFlags.NonPublic)
					.SetValue(a_target, sourceBehaviour.enabled);
			}
		}

		static object CopyValue(object a_value, Dictionary<Object, Object> a_map)
		{
			if (a_value is Object obj)
			{
				return a_map.TryGetValue(obj, out Object mapped) ? mapped : obj;
			}
			if (a_value is Array array)
			{
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), a_map), i);
				}
				return copy;
			}
			if (a_value is IList list && a_value.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(a_value.GetType());
				foreach (object item in list)
				{
					copy.Add(CopyValue(item, a_map));
				}
				return copy;
			}
			// Any other value, such as a dictionary or an instance of a plain class, stays shared
			// with the original, whereas Unity copies fields of [Serializable] classes by value
			// and leaves fields of types it cannot serialize as the new instance's constructor
			// made them.
			return a_value;
		}

		#endregion

		#region Destroy

		internal static void Destroy(Object a_obj, float a_delay)
		{
			if (!ReferenceEquals(a_obj, null) && !a_obj.destroyed)
			{
				s_destroyQueue.Add((a_obj, Time.time + a_delay));
			}
		}

		internal static void DestroyNow(Object a_obj)
		{
			if (ReferenceEquals(a_obj, null) || a_obj.destroyed)
			{
				return;
			}
			if (a_obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray())
				{
					DestroyNow(child.gameObject);
				}
				foreach (Component component in go.components.ToArray())
				{
					DestroyComponent(component, go.activeInHierarchy);
				}
				go.destroyed = true;
				Transform parent = go.transform.m_parent;
				if (!ReferenceEquals(parent, null))
				{
					parent.children.Remove(go.transform);
				}
				roots.Remove(go);
			}
			else if (a_obj is Component component)
			{
				DestroyComponent(component, component.gameObject.activeInHierarchy);
				component.gameObject.components.Remove(component);
			}
			else
			{
				a_obj.destroyed = true;
			}
		}

		static void DestroyComponent(Component a_component, bool a_active)
		{
			if (a_component is MonoBehaviour behaviour)
			{
				foreach (Coroutine routine in behaviour.coroutines.ToArray())
				{
					StopCoroutine(routine);
				}
				if (behaviour.awoken)
				{
					if (a_active && behaviour.enabled)
					{
						Call(behaviour, "OnDisable");
					}
					Call(behaviour, "OnDestroy");
				}
				behaviours.Remove(behaviour);
			}
			a_component.destroyed = true;
		}

		#endregion

		#region Coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour a_owner, IEnumerator a_routine)
		{
			Coroutine coroutine = new Coroutine();
			coroutine.owner = a_owner;
			coroutine.stack.Push(a_routine);
			a_owner.coroutines.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		internal static void StopCoroutine(Coroutine a_routine)
		{
			if (a_routine != null)
			{
				a_routine.done = true;
				a_routine.owner.coroutines.Remove(a_routine);
			}
		}

		static bool IsWaiting(Coroutine a_routine)
		{
			switch (a_routine.waitingOn)
			{
			case Coroutine inner:
				return !inner.done;
			case AsyncOperation operation:
				return !operation.isDone;
			case WaitForSeconds _:
				return Time.time < a_routine.resumeTime;
			default:
				return Time.frameCount < a_routine.resumeFrame;
			}
		}

		static void Step(Coroutine a_routine)
		{
			while (!a_routine.done)
			{
				if (IsWaiting(a_routine))
				{
					return;
				}
				a_routine.waitingOn = null;
				IEnumerator top = a_routine.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
					a_routine.stack.Clear();
				}
				if (!more)
				{
					if (a_routine.stack.Count > 0)
					{
						a_routine.stack.Pop();
					}
					if (a_routine.stack.Count == 0)
					{
						StopCoroutine(a_routine);
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator nested)
				{
					a_routine.stack.Push(nested);
					continue;
				}
				a_routine.waitingOn = current;
				a_routine.resumeFrame = Time.frameCount + 1;
				if (current is WaitForSeconds wait)
				{
					a_routine.resumeTime = Time.time + wait.seconds;
				}
			}
		}

		#endregion

		#region Scenes

		internal static void RegisterScene(string a_name, Action a_builder)
		{
			s_sceneBuilders[a_name] = a_builder;
		}

		internal static AsyncOperation QueueLoad(string a_name)
		{
			AsyncOperation operation = new AsyncOperation();
			s_pendingLoads.Add((a_name, operation));
			return operation;
		}

		/// <summary>
		/// Objects not kept by DontDestroyOnLoad go, then the scene's builder makes its objects,
		/// which wake together once all are made.
		/// </summary>
		internal static void LoadScene(string a_name)
		{
			if (!s_sceneBuilders.TryGetValue(a_name, out Action builder))
			{
				Debug.LogError("Level '" + a_name + "' couldn't be loaded");
				return;
			}
			foreach (GameObject root in roots.ToArray())
			{
				if (!root.keepOnLoad)
				{
					DestroyNow(root);
				}
			}
			Application.loadedLevelName = a_name;
			Deferred(builder);
		}

		#endregion

		#region Player loop

		static IEnumerable<MonoBehaviour> Running()
		{
			return behaviours.ToArray().Where(b => !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy);
		}

		static void Each(string a_message, Func<MonoBehaviour, bool> a_filter)
		{
			foreach (MonoBehaviour behaviour in Running())
			{
				if (!behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy && a_filter(behaviour))
				{
					Call(behaviour, a_message);
				}
			}
		}

		/// <summary>
		/// One frame of the engine's loop, a_deltaTime seconds after the last.
		/// </summary>
		internal static void RunFrame(float a_deltaTime)
		{
			mainThread = mainThread ?? Thread.CurrentThread;
			Time.Advance(a_deltaTime);

			s_fixedAccumulator += Time.deltaTime;
			// Fixed steps per frame have no limit here, so a one-second frame runs about 50 of
			// them; Unity caps the time a frame's fixed steps may cover by Time.maximumDeltaTime.
			while (s_fixedAccumulator >= fixedDeltaTime)
			{
				s_fixedAccumulator -= fixedDeltaTime;
				Each("FixedUpdate", b => b.started);
				Physics.Step(fixedDeltaTime);
			}

			foreach (MonoBehaviour behaviour in Running())
			{
				if (!behaviour.started && !behaviour.destroyed)
				{
					behaviour.started = true;
					Call(behaviour, "Start");
				}
			}
			Each("Update", b => b.started);
			foreach (MonoBehaviour behaviour in behaviours.ToArray())
			{
				foreach (Coroutine routine in behaviour.coroutines.ToArray())
				{
					Step(routine);
				}
			}
			Each("LateUpdate", b => b.started);
			EndOfFrame();
		}

		static void EndOfFrame()
		{
			foreach (var entry in s_destroyQueue.ToArray())
			{
				if (entry.time <= Time.time)
				{
					s_destroyQueue.Remove(entry);
					DestroyNow(entry.obj);
				}
			}
			if (s_pendingLoads.Count > 0)
			{
				var load = s_pendingLoads[0];
				s_pendingLoads.RemoveAt(0);
				// The whole load happens in one frame's end, so a coroutine waiting on it sees
				// progress go from 0 straight to 1 and resumes the next frame; Unity typically
				// spreads an asynchronous load over several frames and reports progress along the
				// way.
				load.operation.m_progress = 0.9f;
				LoadScene(load.scene);
				load.operation.m_progress = 1f;
				load.operation.m_done = true;
			}
		}

		/// <summary>
		/// The engine's OnApplicationPause(paused) to every running behaviour.
		/// </summary>
		internal static void Pause(bool a_paused)
		{
			foreach (MonoBehaviour behaviour in behaviours.ToArray())
			{
				if (!behaviour.destroyed && behaviour.awoken && behaviour.gameObject.activeInHierarchy)
				{
					Messaging.Invoke(behaviour, "OnApplicationPause", a_paused, true);
				}
			}
		}

		/// <summary>
		/// Back to an empty engine, as a new start of the program finds it.
		/// </summary>
		internal static void Reset()
		{
			foreach (GameObject root in roots.ToArray())
			{
				DestroyNow(root);
			}
			roots.Clear();
			behaviours.Clear();
			s_pendingAwake.Clear();
			s_destroyQueue.Clear();
			s_sceneBuilders.Clear();
			s_pendingLoads.Clear();
			s_fixedAccumulator = 0f;
			quitRequested = false;
			Time.Reset();
		}

		#endregion
	}
}
