using System;
using System.Resources;
using System.Runtime.InteropServices;	// Marshaling
using System.Xml.Serialization;
using DRAVEVIO.Robotics;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Contains a event message.
	/// </summary>
	internal class EventMessage: System.EventArgs
	{
		#region Members

		/// <summary>
		/// The message type.
		/// </summary>
		private EventType _type;

		/// <summary>
		/// Title of event.
		/// </summary>
		private string _title;

		/// <summary>
		/// Message of event.
		/// </summary>
		private EventLookup.Message _msg;

		/// <summary>
		/// Representation of number and domain combined.
		/// </summary>
		private string _id;

		/// <summary>
		/// Represents a local controller sdk domain number number or a titan domain number.
		/// </summary>
		private int _number;

		/// <summary>
		/// The domain of the eventlog.
		/// </summary>
		private EventLog.DomainType _domain;

		/// <summary>
		/// Sequence Number.
		/// </summary>
		private int _seqNo;

		/// <summary>
		/// Time of event.
		/// </summary>
		private DateTime _time;

		/// <summary>
		/// Array of arguments.
		/// </summary>
		private object[] _arguments = { "<arg1>", "<arg2>", "<arg3>", "<arg4>", "<arg5>" };

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor for the EventMessage class.
		/// </summary>
		/// <param name="type">
		/// </param>
		/// <param name="domain">
		/// </param>
		/// <param name="number">
		/// </param>
		/// <param name="time">
		/// </param>
		public EventMessage(EventType type, EventLog.DomainType domain, int number, DateTime time)
		{
			_type = type;
			_domain = domain;
			_number = number;
			// Id combines domain and number, e.g. domain 3 and number 42 give "30042". This is
			// distinct per event only while number stays below 10000.
			_id = ((10000 * (int)_domain) + number).ToString();
			_time = time;
			_title = null;
			_msg = null;
			_seqNo = 0;

			DRAVEVIO.Robotics.Diagnostics.ObjectTracker.Add(this);
		}
			
		/// <summary>
		/// Constructor for the EventMessage class.
		/// </summary>
		/// <param name="type">
		/// </param>
		/// <param name="domain">
		/// </param>
		/// <param name="number">
		/// </param>
		/// <param name="time">
		/// </param>
		/// <param name="arguments">
		/// </param>
		public EventMessage(EventType type, EventLog.DomainType domain, int number, DateTime time, 
			object[] arguments) : this(type, domain, number, time)
		{
			// Stored as given, not copied. Without this constructor, arg elements show the
			// placeholders "<arg1>" to "<arg5>".
			_arguments = arguments;
		}

		/// <summary>
		/// Constructor for the EventMessage class.
		/// </summary>
		/// <param name="type">
		/// </param>
		/// <param name="domain">
		/// </param>
		/// <param name="number">
		/// </param>
		/// <param name="time">
		/// </param>
		/// <param name="arguments">
		/// </param>
		/// <param name="seqNo">
		/// </param>
		public EventMessage(EventType type, EventLog.DomainType domain, int number, DateTime time, 
			object[] arguments, int seqNo) : this(type, domain, number, time, arguments)
		{
			_seqNo = seqNo;
		}
		
			/// <summary>
			/// Constructor for the EventMessage class.
			/// </summary>
			/// <param name="msg">
			/// </param>
			public EventMessage(EventMessage msg) : this(msg.Type, msg.Domain, msg.Number, msg.Time, msg.Arguments, msg.SequenceNumber)
		{}

		#endregion	//Constructor

		#region Properties
		/// <summary>
		/// Get the description of the message.
		/// </summary>
		public string Description
		{
			get
			{
				string desc = string.Empty;
				try
				{
					// The message is looked up once, on first use of any text property, and
					// reused. If a setter runs first it creates an empty Message, and the getters
					// then return that instead of looking the text up.
					if (_msg == null)
					{
						_msg = EventLookup.GetMessage(_domain, _number, _arguments);
					}
					desc = _msg.Description;
				}
				catch(Exception e)
				{
					DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "Get Description", e);
				}
				return desc;
			}
			set
			{
				try
				{
					if (_msg == null)
					{
						_msg = new EventLookup.Message(string.Empty, string.Empty);
					}
					_msg.Description = value;
				}
				catch (Exception e)
				{
					DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "Set Description", e);
				}
			}
		}

		/// <summary>
		/// Get the action of the message.
		/// </summary>
		public string Actions
		{
			get
			{
				string cor = string.Empty;
				try
				{
					if (_msg == null)
					{
						_msg = EventLookup.GetMessage(_domain, _number, _arguments);
					}
					cor = _msg.Actions;
				}
				catch(Exception e)
				{
					DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "Get Actions", e);
				}
				return cor;
			}
			set
			{
				try
				{
					if (_msg == null)
					{
						_msg = new EventLookup.Message(string.Empty, string.Empty);
					}
					_msg.Actions = value;
				}
				catch (Exception e)
				{
					DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "Set Actions", e);
				}
			}
		}

		/// <summary>
		/// Get cause of the message.
		/// </summary>
		public string Causes
		{
			get
			{
				string cause = string.Empty;
				try
				{
					if (_msg == null)
					{
						_msg = EventLookup.GetMessage(_domain, _number, _arguments);
					}
					cause = _msg.Causes;
				}
				catch(Exception e)
				{
					DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "Get Cause", e);
				}
				return cause;
			}
		}

		/// <summary>
		/// Get the consequence of the message.
		/// </summary>
		public string Consequences
		{
			get
			{
				string cons = string.Empty;
				try
				{
					if (_msg == null)
					{
						_msg = EventLookup.GetMessage(_domain, _number, _arguments);
					}
					cons = _msg.Consequences;
				}
				catch(Exception e)
				{
					DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "Get Consequences", e);
				}
				return cons;
			}
		}

		/// <summary>
		/// Get the title of the message.
		/// </summary>
		public string Title
		{
			get
			{
				try
				{
					// Looked up once; the result, empty or not, is kept unless it is null.
					if (_title == null)
					{
						_title = EventLookup.GetTitle(_domain, _number, _arguments);
					}
				}
				catch(Exception e)
				{
					DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "Get Title", e);
				}

				return _title;
			}
			set
			{
				_title = value;
			}
		}

		/// <summary>
		/// Setting Id changes neither Domain nor Number.
		/// </summary>
		public string Id
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
			}
		}

		/// <summary>
		/// Local controller sdk domain number or a titan domain number.
		/// </summary>
		public int Number
		{
			get
			{
				return _number;
			}
		}

		/// <summary>
		/// Get the message type.
		/// </summary>
		public EventType Type
		{
			get
			{
				return _type;
			}
		}

		/// <summary>
		/// Get the domain of the event.
		/// </summary>
		public EventLog.DomainType Domain
		{
			get
			{
				return _domain;
			}
		}

		/// <summary>
		/// Get the time of event.
		/// </summary>
		public DateTime Time
		{
			get
			{
				return _time;
			}
		}

		/// <summary>
		/// Get the sequence number.
		/// </summary>
		public int SequenceNumber
		{
			get
			{
				return _seqNo;
			}
		}

		/// <summary>
		/// Arguments to title and message.
		/// </summary>
		public object[] Arguments
		{
			get
			{
				return _arguments;
			}
		}

		#endregion	//Properties
	}

}
