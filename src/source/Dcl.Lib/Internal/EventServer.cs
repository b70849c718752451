using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
	/// <summary>
	/// Priority of a data subscription.
	/// </summary>
	internal enum EventPriority
	{
		Normal,
		High
	}

	/// <summary>
	/// Handles a new value of a subscribed attribute.
	/// </summary>
	internal delegate void EventServerHandler(EventServerMsg evtMsg);

	/// <summary>
	/// A new value of a subscribed attribute.
	/// </summary>
	internal class EventServerMsg
	{
		private string _data;

		public EventServerMsg(string data)
		{
			_data = data;
		}

		/// <summary>
		/// Gets the attribute's value.
		/// </summary>
		public string Data
		{
			get
			{
				return _data;
			}
		}
	}

	/// <summary>
	/// A subscription to an attribute of a controller resource.
	/// </summary>
	internal class DataSubscription
	{
		public string Url;
		public string Attribute;
		/// <summary>
		/// The attribute's value as last handed to the handler.
		/// </summary>
		public string Data;
		/// <summary>
		/// Whether the handler gets the current value right after subscribing.
		/// </summary>
		public bool SendCurrent;
		public EventServerHandler Handler;
		public int Cookie;
		public EventPriority Priority;

		public DataSubscription(string url, string attribute, string data, bool sendCurrent, EventServerHandler handler, int cookie, EventPriority priority)
		{
			Url = url;
			Attribute = attribute;
			Data = data;
			SendCurrent = sendCurrent;
			Handler = handler;
			Cookie = cookie;
			Priority = priority;
		}
	}

	/// <summary>
	/// Reads the subscribed attributes from the controller on a thread of its own, and calls a
	/// subscription's handler, on that thread and holding no lock, whenever its value changes.
	/// </summary>
	internal class EventServer : IDisposable
	{
		private const int _period = 150;
		private ArrayList _subscriptions = new ArrayList();
		private ManualResetEvent _stop = new ManualResetEvent(false);
		private Thread _thread;

		private EventServer()
		{
			_thread = new Thread(new ThreadStart(Run));
			_thread.IsBackground = true;
			_thread.Name = "Dcl.EventServer";
			_thread.Start();
		}

		/// <summary>
		/// Creates an event server and starts its thread.
		/// </summary>
		public static EventServer CreateEventServer()
		{
			return new EventServer();
		}

		/// <summary>
		/// Adds a subscription.
		/// </summary>
		public void Subscribe(ref DataSubscription subscription)
		{
			lock (_subscriptions.SyncRoot)
			{
				if (subscription.SendCurrent)
					subscription.Data = null;
				_subscriptions.Add(subscription);
			}
		}

		/// <summary>
		/// Removes a subscription; its handler is not called after this returns, unless it runs already.
		/// </summary>
		public void Unsubscribe(DataSubscription subscription)
		{
			lock (_subscriptions.SyncRoot)
			{
				_subscriptions.Remove(subscription);
			}
		}

		/// <summary>
		/// Stops the server's thread, waiting a second at the most.
		/// </summary>
		public void Dispose()
		{
			_stop.Set();
			if (Thread.CurrentThread != _thread)
				_thread.Join(1000);
		}

		private void Run()
		{
			while (!_stop.WaitOne(_period))
			{
				object[] subscriptions;
				lock (_subscriptions.SyncRoot)
				{
					subscriptions = _subscriptions.ToArray();
				}
				foreach (DataSubscription subscription in subscriptions)
				{
					string value = ReadAttribute(subscription);
					bool changed;
					lock (_subscriptions.SyncRoot)
					{
						changed = value != null && value != subscription.Data && _subscriptions.Contains(subscription);
						if (changed)
							subscription.Data = value;
					}
					if (changed)
					{
						try
						{
							subscription.Handler(new EventServerMsg(value));
						}
						catch (Exception e)
						{
							ExceptionHelp.HandleException(this, "Run", e);
						}
					}
				}
			}
		}

		private string ReadAttribute(DataSubscription subscription)
		{
			string data = null;
			try
			{
				IntPtr value = IntPtr.Zero;
				int hr = Adapt.GetAttribute(subscription.Url, subscription.Attribute, ref value);
				if (hr >= 0)
				{
					data = Marshal.PtrToStringUni(value);
					Adapt.FreeString(value);
				}
				else
					NetTrace.Write("[Dcl.EventServer] GetAttribute {0} {1} FAILED (error code: {2:X})\n", subscription.Url, subscription.Attribute, hr);
			}
			catch (Exception e)
			{
				ExceptionHelp.HandleException(this, "ReadAttribute", e);
			}
			return data;
		}
	}
}
