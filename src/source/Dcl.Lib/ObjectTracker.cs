using System;
using System.Collections;

namespace DRAVEVIO.Robotics.Diagnostics
{
	/// <summary>
	/// Keeps track of the objects that the library creates, without keeping them alive.
	/// </summary>
	internal abstract class ObjectTracker
	{
		private static ArrayList _objects = new ArrayList();
		private static object _lockObj = new object();

		/// <summary>
		/// Keeps a weak reference to the object; lets go of those whose objects are gone when the list is full.
		/// </summary>
		public static void Add(object obj)
		{
			lock (_lockObj)
			{
				if (_objects.Count == _objects.Capacity)
				{
					ArrayList alive = new ArrayList(_objects.Capacity);
					foreach (WeakReference r in _objects)
					{
						if (r.IsAlive)
							alive.Add(r);
					}
					_objects = alive;
				}
				_objects.Add(new WeakReference(obj));
			}
		}
	}
}
