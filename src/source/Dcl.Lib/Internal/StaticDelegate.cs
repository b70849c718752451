using System;
using System.Collections;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
	/// <summary>
	/// The handler list behind a static event: each handler with the object that added it.
	/// The caller locks it.
	/// </summary>
	internal class StaticDelegate<T>
	{
		private ArrayList _owners = new ArrayList();
		private ArrayList _handlers = new ArrayList();

		/// <summary>
		/// Adds a handler for an owner.
		/// </summary>
		public void Add(object owner, T handler)
		{
			_owners.Add(owner);
			_handlers.Add(handler);
		}

		/// <summary>
		/// Removes the first handler that the owner added and that equals the handler.
		/// </summary>
		public void Remove(object owner, T handler)
		{
			for (int i = 0; i < _handlers.Count; i++)
			{
				if (_owners[i] == owner && object.Equals(_handlers[i], handler))
				{
					_owners.RemoveAt(i);
					_handlers.RemoveAt(i);
					return;
				}
			}
		}

		/// <summary>
		/// Gets the number of handlers.
		/// </summary>
		public int Size
		{
			get
			{
				return _handlers.Count;
			}
		}

		/// <summary>
		/// Gets the handlers in the order that they were added.
		/// </summary>
		public Delegate[] GetInvocationList()
		{
			Delegate[] handlers = new Delegate[_handlers.Count];
			_handlers.CopyTo(handlers);
			return handlers;
		}
	}
}
