// Stand-in for the game engine (UnityEngine): Transform - the object hierarchy, with local and
// world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// World position, rotation and scale are worked out on each read by walking up the parent
	/// chain; reparenting also moves the object between its parent's child list and Engine's root
	/// list and reports any change in its active state.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform a_parent)
		{
			SetParent(a_parent, true);
		}

		public void SetParent(Transform a_parent, bool a_worldPositionStays)
		{
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			if (!ReferenceEquals(m_parent, null))
			{
				m_parent.children.Remove(this);
			}
			else
			{
				Engine.roots.Remove(gameObject);
			}
			m_parent = ReferenceEquals(a_parent, null) || a_parent.destroyed ? null : a_parent;
			if (m_parent != null)
			{
				m_parent.children.Add(this);
			}
			else if (!gameObject.isAsset && !gameObject.destroyed)
			{
				Engine.roots.Add(gameObject);
			}
			if (a_worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = (m_parent == null) ? Vector3.one : m_parent.lossyScale;
				localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
			}
			if (wasActive != gameObject.activeInHierarchy)
			{
				Engine.HierarchyActivationChanged(gameObject, !wasActive);
			}
		}

		static float Divide(float a_value, float a_by)
		{
			return a_by == 0f ? 0f : a_value / a_by;
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_parent != null)
				{
					t = t.m_parent;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int a_index)
		{
			return children[a_index];
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		public bool IsChildOf(Transform a_parent)
		{
			for (Transform t = this; t != null; t = t.m_parent)
			{
				if (t == a_parent)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A descendant by name, or by a path of names ("Child/Grandchild"); inactive ones too.
		/// </summary>
		public Transform Find(string a_path)
		{
			Transform t = this;
			foreach (string part in a_path.Split('/'))
			{
				t = t.children.Find(c => !c.destroyed && c.name == part);
				if (t == null)
				{
					return null;
				}
			}
			return t;
		}

		public Vector3 lossyScale
		{
			get { return (m_parent == null) ? localScale : Vector3.Scale(m_parent.lossyScale, localScale); }
		}

		public Vector3 position
		{
			get { return (m_parent == null) ? localPosition : m_parent.TransformPoint(localPosition); }
			set { localPosition = (m_parent == null) ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return (m_parent == null) ? localRotation : m_parent.rotation * localRotation; }
			set { localRotation = (m_parent == null) ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
		}

		public Vector3 TransformPoint(Vector3 a_point)
		{
			return position + rotation * Vector3.Scale(lossyScale, a_point);
		}

		public Vector3 InverseTransformPoint(Vector3 a_point)
		{
			Vector3 scale = lossyScale;
			Vector3 p = Quaternion.Inverse(rotation) * (a_point - position);
			return new Vector3(Divide(p.x, scale.x), Divide(p.y, scale.y), Divide(p.z, scale.z));
		}

		public void Rotate(Vector3 a_eulerAngles)
		{
			localRotation = localRotation * Quaternion.Euler(a_eulerAngles);
		}
	}
}
