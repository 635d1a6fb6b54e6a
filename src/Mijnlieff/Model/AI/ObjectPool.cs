using System;
using System.Collections.Generic;

namespace Mijnlieff.Model.AI
{
	/// <summary>
	/// A class to help improve negamaxes performance, especially with the
	/// garbage collector atm. Reinitializing new stuff all the time is a waste of GC time.
	/// </summary>
	public class ObjectPool<T>
	{
		public ObjectPool(Func<T> objectGenerator)
		{
			if (objectGenerator == null) { throw new ArgumentNullException("objectGenerator"); }
			_objects = new List<T>();
			_objectGenerator = objectGenerator;
		}

		private List<T> _objects;
		private Func<T> _objectGenerator;

		/// <summary>
		/// Reuses the most recently returned object, else builds a new one outside the lock.
		/// </summary>
		public T GetObject()
		{
			lock (_objects) { // Lock is used to prevent unpredictable outcomes...
				if (_objects.Count > 0)
				{
					// Get most recent
					T recoveredObject = _objects[_objects.Count - 1];
					_objects.RemoveAt(_objects.Count - 1);
					return recoveredObject;
				}
			}
			// Or create a new one
			T newObject = _objectGenerator();
			return newObject;
		}

		public void PutObject(T item)
		{
			// Adds without taking the lock that GetObject uses.
			_objects.Add(item);
		}
	}
}
