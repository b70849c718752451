/*
 * Wraps one domain of a controller event log behind an Adapt client connection whose URL ends in
 * the domain number, and reads its entries by sequence number into EventList objects built from
 * native RobEvent records. Each instance keeps its own connection, domain and read position. The
 * event server, the NewMsg subscription with its read position, and the cleared-event handlers are
 * static and shared by all instances. The first NewMsg handler opens a connection to domain 0 and
 * subscribes to the log's change counter; each change notification runs OnMsg, which reads the
 * entries after the last seen sequence number and passes each one to every handler. A static
 * reference count, raised in the constructor and lowered in Dispose, lets the last instance
 * disposed tear down the shared subscription and event server.
 */
using System;
using System.Collections;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;

using DRAVEVIO.Robotics.Dcl.Internal;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Each construction increments the shared reference count, and the shared event server and
	/// subscription are released only when Dispose brings that count back to zero.
	/// </summary>
	internal class EventLog : DclBase, IDisposable
	{
		/// <summary>
		/// Upper bound on the entries any read returns; larger native results are trimmed to this
		/// many, and a read that starts from the newest end asks for this many.
		/// </summary>
		public const int MAX_NO_EVENTS = 1000;
		/// <summary>
		/// Largest uint value; passed as the start sequence number for a backward read from the
		/// newest end and as the count for an uncapped forward read, and a sequence number that
		/// comes back equal to it is reset to 0.
		/// </summary>
		private const uint _MaxSeqNo = 0xFFFFFFFF;

		public delegate void EventLogClearedEventHandler(object sender, EventLogClearedArgs arg);

		/// <summary>
		/// The numeric value of a domain forms the last segment of the connection URL, keys the
		/// enabled-domains table and indexes the fallback description array.
		/// </summary>
		internal enum DomainType 
		{
			All		= 0,
			Domain1	= 1,
			Domain2	= 2,
			Domain3	= 3,
			Domain4	= 4,
			Domain5	= 5,
			Domain6	= 6,
			Domain7	= 7,
			Domain8	= 8,
			Domain9	= 9,
			Internal = 10,
			Domain11 = 11,
			Domain12 = 12,
			Domain13 = 13,
			Domain14 = 14,
			Domain15 = 15,
			Domain16 = 16,
			Domain17 = 17,
			Domain18 = 18,
			Domain19 = 19,
			Domain20 = 20,
			NoOfDomains = 21
		}

		DomainType _domain;
		/// <summary>
		/// Read position for GetEvents on this instance; 0 means the next read starts backward from
		/// the newest entry, otherwise a forward read continues from this number.
		/// </summary>
		uint       _seqNo;

		/// <summary>
		/// Starts a new event sequence list, eventually including previous events.
		/// </summary>
		public static void StartSeqNoFromBeginning()
		{
			// With the position reset to 0, the next change notification reads backward from the
			// newest entry, and the restored first-event flag makes it drop entries before a
			// recent restart again.
			_seqNoEvent = 0;
      _bFirstEvent = true;
		}

		/// <summary>
		/// Constructor, creates and connects to a specified domain.
		/// </summary>
		/// <param name="domain"></param>
		public EventLog(DomainType domain)
		{
			int  hr = ReturnCodes.RSLIB_S_OK;
			ReturnCodeRobAPI[] Exceptions; 

			try
			{
				// Marked unconnected first so that Dispose, if the connection below fails, skips
				// disconnecting.
				_clientId = -1;
				_seqNo    = 0;

				lock (_lockRefCountObjects)
				{
					// Counted before connecting; a failed connection calls Dispose below, which
					// takes this count back down.
					_refCount++;
					// Create an event server		
					if (null == _eServer)
						_eServer = EventServer.CreateEventServer();
				}

				// Create URL for the adapt connect
				Url     = ControllerUrl + "/EVENTLOGS/" + ((int) domain);

				_domain = domain;
				_seqNo  = 0;

				// Connect to the event log in order to be sure it exists.
				hr = Adapt.Connect(Url, ClientID, ref _clientId);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, GetType().Name, e);
			}

			// A negative return code means the domain could not be opened; the instance is
			// disposed before the exception is raised, so the count taken above is returned.
			if (hr < 0)
			{
				Dispose();
				NetTrace.Write("[Dcl.EventLog] AdtConnect FAILED (error code: {0:X})\n", hr);
				Exceptions = new ReturnCodeRobAPI[1];
				Exceptions[0] = ReturnCodeRobAPI.ENONEXISTENTNAME_IE;
				ExceptionHelp.GenerateException(this, GetType().Name, (ReturnCodeRobAPI) hr, Exceptions, Adapt.GetLastError(_clientId, hr));
			}
		}

		/// <summary>
		/// Read position for change notifications, shared by all instances and guarded by _lockObj;
		/// 0 means read backward from the newest entry.
		/// </summary>
		private static uint _seqNoEvent   = 0;
		/// <summary>
		/// Serialises reads through the static GetEvents, for both the notification position and
		/// instance positions.
		/// </summary>
		private static object _lockObj    = new object();
		/// <summary>
		/// Guards the two static handler lists, the subscription and its connection id.
		/// </summary>
		private static object _lockEvt    = new object();
		private static object _lockRefCountObjects = new object();
		private static EventServer _eServer = null;
		/// <summary>
		/// Connection id used by OnMsg reads; set back to -1 whenever the notification setup is
		/// torn down.
		/// </summary>
		private static int _eventId = -1;
		/// <summary>
		/// Window used to decide whether a restart event is recent: two minutes before the last
		/// entry read.
		/// </summary>
		private static TimeSpan _maxTime   = new TimeSpan(0, 2, 0);
		/// <summary>
		/// True until the first notification batch is handled; that batch is filtered through
		/// FindRestartEvent.
		/// </summary>
		private static bool _bFirstEvent = true;

		/// <summary>
		/// Handlers of EventLogCleared from every instance, held statically so a clear on any
		/// instance reaches all of them; null when empty.
		/// </summary>
		private static StaticDelegate<EventLogClearedEventHandler> _evtLogCleared = null;

		internal class EventLogClearedArgs : DclEventArgs
		{
			DomainType _type;

			public EventLogClearedArgs(DomainType type)
			{
				_type = type;
			}

			/// <summary>
			/// True when the clear covered every domain or exactly the one asked about; e.g. args
			/// built with Domain3 answer true for Domain3 and false for Domain4, while args built
			/// with All answer true for both.
			/// </summary>
			public bool IsDomainCleared(DomainType type)
			{
				bool res = false;
				if (_type == DomainType.All || type == _type)
					res = true;
				return res;
			}
		}

		/// <summary>
		/// Event diagnosing changes in the event log.
		/// </summary>
		public event EventLogClearedEventHandler EventLogCleared
		{
			add 
			{
				lock(_lockEvt)
				{
					// The shared list is created by the first handler and dropped again when the
					// last one is removed.
					if (_evtLogCleared == null)
						_evtLogCleared  = new StaticDelegate<EventLogClearedEventHandler>();
					_evtLogCleared.Add(this, value);
				}
			}
			remove 
			{
				lock(_lockEvt)
				{
					if (_evtLogCleared != null)
					{
						_evtLogCleared.Remove(this, value);
						if (_evtLogCleared.Size == 0)
							_evtLogCleared = null;
					}
				}
			}
		}

		private static StaticDelegate<EventHandler> _evt = null;
		private static DataSubscription _dSub = null;

		/// <summary>
		/// Event diagnosing new messages in the event log.
		/// </summary>
		public event EventHandler NewMsg
		{
			add 
			{
				int hr = ReturnCodes.RSLIB_S_OK;
				ReturnCodeRobAPI[] Exceptions; 

				try
				{
					lock(_lockEvt)
					{
						// Without an event server no subscription is made and the handler is not
						// added.
						if (_eServer != null)
						{
							// Only the first handler sets up the connection and subscription;
							// later handlers are just appended to the shared list.
							if (_evt == null)
							{
								// Notification reads use a separate connection to domain 0, the
								// value of DomainType.All, independent of this instance's domain.
								hr = Adapt.Connect(ControllerUrl + "/EVENTLOGS/0", ClientID, ref _eventId);
								if (hr >= 0)
								{
									try
									{
										// Create a subscription for monitoring changes in the eventlog
										_dSub = new DataSubscription(ControllerUrl + "/EVENTLOGS", "ChangeCount", "", true, new EventServerHandler(OnMsg), 0, EventPriority.High);
										// The handler list is created only after Subscribe
										// succeeds, so a failed subscription leaves _evt null and
										// the next add retries the whole setup.
										_eServer.Subscribe(ref _dSub);
										_evt = new StaticDelegate<EventHandler>();
										_evt.Add(this, value);
									}
									catch (GeneralException e)
									{ 
										// The connection is closed and the id reset so a failed
										// setup leaves no open id behind.
										Adapt.Disconnect(_eventId);
										_eventId = -1;
										_dSub    = null;
										ExceptionHelp.ReThrowException(this, "add " + EventNames.NewMsg, e);
									}
									catch (Exception e)
									{
										Adapt.Disconnect(_eventId);
										_eventId = -1;
										_dSub    = null;
										throw e;
									}
								}
							}
							else
								_evt.Add(this, value);
						}
					}
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "add " + EventNames.NewMsg, e);
				}
				// Only the Adapt.Connect above assigns hr, so this reports a failed first-handler
				// connection.
				if (hr < 0)
				{
					NetTrace.Write("[Dcl.EventLog] AdtConnect FAILED (error code: {0:X})\n", hr);
					Exceptions = new ReturnCodeRobAPI[1];
					Exceptions[0] = ReturnCodeRobAPI.ENONEXISTENTNAME_IE;
					ExceptionHelp.GenerateException(this, EventNames.NewMsg, (ReturnCodeRobAPI) hr, Exceptions, Adapt.GetLastError(_clientId, hr));
				}
			}
			remove 
			{
				try
				{
					lock(_lockEvt)
					{	
						if (_evt != null)
						{
							_evt.Remove(this, value);
							if (_evt.Size == 0)
								_evt = null;
							// Removing the last handler ends the subscription and closes the
							// notification connection; the next add must set both up again.
							if (_evt == null)
							{
								if (_dSub != null && _eServer != null)
									_eServer.Unsubscribe(_dSub);
								_dSub = null;
								if (_eventId != -1)
									Adapt.Disconnect(_eventId);
								_eventId = -1;
							}
						}
					}
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "remove " + EventNames.NewMsg, e);
				}
			}
		}

		private static void OnClear(DomainType type)
		{
			Delegate[] delegates;
			int number;

			lock(_lockEvt)
			{
				// A list left with no entries is discarded so the check below skips the call
				// entirely.
				if (_evtLogCleared != null && _evtLogCleared.Size == 0)
					_evtLogCleared = null;
			}

			if (_evtLogCleared != null)
			{
				delegates = null;
				lock(_lockEvt)
				{
					// The invocation list is copied under the lock and the handlers are called
					// outside it, so they run without holding _lockEvt.
					if (_evtLogCleared != null)
						delegates = _evtLogCleared.GetInvocationList();
				}
				if (delegates != null)
				{
					// Each handler gets its own args, a null sender and its own try, so one
					// throwing handler does not stop the rest.
					for(number = 0; number < delegates.Length; number++)
					{
						Delegate evtDlg = delegates[number];
						try
						{
							((EventLogClearedEventHandler) evtDlg)(null, new EventLogClearedArgs(type));
						}
						catch (Exception e)
						{
							ExceptionHelp.HandleException("Dcl.Eventlog/EventLog.cs", "OnClear", e);
						}
					}
				}
			}
		}

		/// <summary>
		/// Handles callback functions from EventServer
		/// </summary>
		/// <param name="evtMsg">The generated event from EventServer</param>
		private static void OnMsg(EventServerMsg evtMsg)
		{
			try
			{
				EventList eList;
				string data;
				uint seqNo, count;
				ReadMode mode;
				int restart, i;
				EventMessage eMsg;
				Delegate[] delegates;
				int number;

				lock (_lockEvt)
				{
					// A notification that arrives after the last handler went away tears down the
					// subscription and connection instead of reading.
					if (_evt == null || _evt.Size == 0)
					{
						if (_dSub != null && _eServer != null)
							_eServer.Unsubscribe(_dSub);
						_dSub = null;
						if (_eventId != -1)
							Adapt.Disconnect(_eventId);
						_eventId = -1;
						_evt  = null;
					}
				}

				if (_evt != null)
				{
					data = evtMsg.Data;
					// Only payloads starting with -SeqNo are treated as a change; any other
					// payload is traced and ignored.
					if(data.StartsWith("-SeqNo"))
					{
						eList	= null;

						lock(_lockObj)
						{		
							{
								seqNo = _seqNoEvent;
								count = _MaxSeqNo;
								mode  = ReadMode.Forward;
								// First read after a reset walks backward from the newest entry
								// for at most MAX_NO_EVENTS entries; otherwise it reads forward,
								// uncapped, from the last seen number.
								if (_seqNoEvent == 0)
								{
									mode  = ReadMode.Backward;
									seqNo = _MaxSeqNo;
									count = MAX_NO_EVENTS;
								}
								// A failed read is swallowed: eList stays null, nothing is raised,
								// and the position is kept for the next notification.
								try
								{
									eList                       = GetEvents(_eventId, ref seqNo, ref count, mode);
									// The shared position is only moved forward, never back to a
									// lower number returned by the read.
									if (seqNo > _seqNoEvent		)
										_seqNoEvent = seqNo;

									// A returned position equal to _MaxSeqNo is turned back into
									// 0, so the next notification reads backward from the newest
									// end again.
									if (_seqNoEvent == _MaxSeqNo)
										_seqNoEvent = 0;
								}
								catch (GeneralException)
								{
								}

							}
						}

						if (eList != null)
						{
							restart = 0;					
							i		= 0;
							// Only the first batch is filtered: if it holds a restart event within
							// _maxTime of its last entry, delivery starts at that event; if none
							// is found, restart is -1 and the whole batch is skipped. Later
							// batches start at index 0.
							if (_bFirstEvent)
							{
								_bFirstEvent = false; 
								restart = FindRestartEvent(eList, _maxTime);
							}
							// We don`t want to throw events from a previous session.
							// Therefore we don`t want events before a system restart.
							if (restart >= 0)
							{
								i = restart;
								for (; i < eList.Count ; i++)
								{
									eMsg = (EventMessage) eList[i];
									delegates = null;
									// The handler list is re-read for every message, so handlers
									// removed meanwhile stop receiving the rest of the batch.
									lock(_lockEvt)
									{
										if (_evt != null)
											delegates = _evt.GetInvocationList(); 
									}
									if (delegates != null)
									{
										for(number = 0; number < delegates.Length; number++)
										{
											Delegate evtDlg = delegates[number];
											try
											{
												((EventHandler) evtDlg)(null, eMsg);
											}
											catch (Exception e)
											{
												ExceptionHelp.HandleException("Dcl.Eventlog/EventLog.cs", "OnMsg", e);
											}
										}
									}
								}
							}
						}
					}
					else
					{
						NetTrace.Write("[Dcl.EventLog] Invalid event data: {0} !\n", data);
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.HandleException("Dcl.Eventlog/EventLog.cs", "OnMsg", e);
			}
		}

		/// <summary>
		/// Finds the last system restart event that lies within the given time
		/// before the last event in the list.
		/// </summary>
		/// <param name="eList">The events to search.</param>
		/// <param name="max"> The maximum time diff forward from the moment.</param>
		/// <returns>The index of the restart event, or -1 if none was found.</returns>
		private static int FindRestartEvent(EventList eList, TimeSpan max)
		{
			// Stays -1 when no entry matches or the list is empty.
			int restart = -1;
			try
			{
				for(int i = 0; i < eList.Count; i++)
				{
					EventMessage eM = (EventMessage) eList[i];
					// Every matching entry is tested and a later match overwrites an earlier one,
					// so the result is the last qualifying index; e.g. matches at indexes 2 and 7,
					// both less than two minutes before the last entry, return 7.
					if (eM.Id == "10045")
					{
						EventMessage eMTmp = (EventMessage) eList[eList.Count - 1];
						// Measured against the final entry of the list, not the current time; e.g.
						// last entry at 10:05:00 and match at 10:03:30 give 1:30, inside the
						// default two-minute window.
						TimeSpan diff = eMTmp.Time - eM.Time;
						if (diff < max)
							restart = i;
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("Dcl.Eventlog/EventLog.cs", "FindRestartEvent", e);
			}
			return restart;
		}

		private static string _language = "en";
		/// <summary>
		/// Initialises eventlog with translated statuses.
		/// </summary>
		/// <param name="language"></param>
		public static void Init(string language)
		{
			try
			{
				// A null or empty language leaves _language unchanged; a changed value makes the
				// next GetEnabledDomains call refetch its table.
				if (language != null && language.Length > 0)
					_language = language;
				EventLookup.Init(language);
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException("Eventlog.cs", "Init", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("Eventlog.cs", "Init", e);
			}
		}

		public static void Close()
		{
			try
			{
				EventLookup.Close();
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("Eventlog.cs", "Close", e);
			}
		}

		/// <summary>
		/// One row of the enabled-domains table returned by EventLookup, looked up by domain number
		/// in GetDescription.
		/// </summary>
		internal class EventLogDomain
		{
			public DomainType Domain;
			public string Description;

			public EventLogDomain(DomainType domain, string description)
			{
				Domain = domain;
				Description = description;
			}
		}
		/// <summary>
		/// Language the cached _domainsEx was fetched for; compared with _language to decide when
		/// to refetch.
		/// </summary>
		static string _currlanguage = null;
		/// <summary>
		/// Number of live instances, guarded by _lockRefCountObjects.
		/// </summary>
		static int _refCount = 0;
		/// <summary>
		/// Sorted domain cache built from _domainsEx; cleared whenever the table is refetched.
		/// </summary>
		static DomainType[] _domains = null;
		static Hashtable _domainsEx = null;
		/// <summary>
		/// Gets the enabled domains from the selected configuration.
		/// </summary>
		/// <returns></returns>
		public static DomainType[] GetEnabledDomains()
		{
			try
			{
				// Refetch when nothing is cached or Init changed the language since the last
				// fetch.
				if (_domainsEx == null || _currlanguage == null || _currlanguage != _language)
				{
					_domains     = null;
					_currlanguage = _language;
					_domainsEx    = EventLookup.GetEnabledDomains();
				}

				if (_domains == null)
				{
					// The same array instance is handed to every caller until the next rebuild.
					_domains = new DomainType[_domainsEx.Count];
					ArrayList al = new ArrayList();
					foreach (EventLogDomain eLD in _domainsEx.Values)
					{
						al.Add(eLD.Domain);
					}
					// Boxed enum values sort by their numeric value, so the result is in ascending
					// domain order; e.g. table values 7, 1, 3 give Domain1, Domain3, Domain7.
					al.Sort();					
					al.CopyTo(_domains, 0);
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("Eventlog.cs", "GetEnabledDomains", e);
			}
			return _domains;
		}

		private static string[] _static_descriptions =
			new string[] {"All messages", "Operational", "System", "Hardware", "Program",
							"Motion", "Operator", "IO", 
							"UserDef", "OptionalProducts", "Internal",
							"Arc Welding", "Spot Welding", "Paint", 
							"Pick & Place", "Not used"};

		/// <summary>
		/// Gets the description to be viewd to the user.
		/// </summary>
		public string Description
		{
			get
			{
				string desc = string.Empty;
				try
				{
					desc = GetDescription((int) _domain);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "get Description", e);
				}
				return desc;
			}
		}

		public static string GetEventLogDescription(DomainType domain)
		{
			string desc = string.Empty;
			try
			{
				desc = GetDescription((int)domain);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("Eventlog.cs", "GetEventLogDescription", e);
			}
			return desc;
		}

		private static string GetDescription(int domain)
		{
			// Looks the domain number up in the enabled-domains table and falls back to the fixed
			// names when the table text is empty; e.g. domain 4 with empty table text gives
			// Program. A number with no table entry makes the cast yield null and the Description
			// access throw, which the catch reports through GenerateException.
			string desc = string.Empty;
			try
			{
				// This fills the table without recording _currlanguage, so a later
				// GetEnabledDomains call still refetches it.
				if (_domainsEx == null)
					_domainsEx = EventLookup.GetEnabledDomains();
				desc = ((EventLogDomain) _domainsEx[domain]).Description;
				if (desc == null || desc.Length == 0)
				{
					// The fallback array holds 16 names, indexes 0 to 15; higher domain numbers
					// keep the empty text.
					if (domain < _static_descriptions.Length)
						desc = _static_descriptions[domain];
				}
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException("Eventlog.cs", "GetDescription", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("Eventlog.cs", "GetDescription", e);
			}
			return desc;
		}
		/// <summary>
		/// Gets and sets the domain to be viewed.
		/// </summary>
		public DomainType Domain
		{
			get
			{
				return _domain;
			}
			set
			{
				// Setting the same domain does nothing, so it neither reconnects nor resets the
				// read position.
				if (_domain != value)
				{
					int	hr = 0;
					try
					{
						Url = ControllerUrl + "/EVENTLOGS/" + ((int) value);
						int oldId = _clientId;
						// The new domain is connected before the old id is released, so a failed
						// connect leaves _domain and _seqNo unchanged.
						if ((hr = Adapt.Connect(Url, ClientID, ref _clientId)) >= 0)
						{
							_domain = value;
							// A fresh domain starts its reads backward from the newest entry.
							_seqNo  = 0;

							Adapt.Disconnect(oldId);
						}
					}
					catch (Exception e)
					{
						ExceptionHelp.GenerateException(this, "set Domain", e);
					}
					if (hr < 0)
					{
						ReturnCodeRobAPI[] Exceptions;
						Exceptions = new ReturnCodeRobAPI[1];
						Exceptions[0] = ReturnCodeRobAPI.ENONEXISTENTNAME_IE;
						ExceptionHelp.GenerateException(this, "Set " + EventNames.Domain, (ReturnCodeRobAPI) hr, Exceptions, Adapt.GetLastError(_clientId, hr));
					}
				}
			}
		}

		/// <summary>
		/// Gets the current size.
		/// </summary>
		public int Size
		{
			get
			{
				int size   = 0;
				int hr     = 0;
				try
				{
					hr = Adapt.LogSize(_clientId, out size);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, EventNames.Size, e);
				}
				if (hr < 0)
				{
					ReturnCodeRobAPI[] Exceptions;
					Exceptions = new ReturnCodeRobAPI[1];
					Exceptions[0] = ReturnCodeRobAPI.ENONEXISTENTNAME_IE;
					ExceptionHelp.GenerateException(this, "Get " + EventNames.Size, (ReturnCodeRobAPI) hr, Exceptions, Adapt.GetLastError(_clientId, hr));
				}
				return size;
			}
		}

		/// <summary>
		/// Gets the maximum size. Setting it has no effect.
		/// </summary>
		public int MaxSize
		{
			get
			{
				int mSize  = 0;
				int hr     = 0;
				try
				{
					hr = Adapt.MaxLogSize(_clientId, out mSize);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "get " + EventNames.MaxSize, e);
				}
				if (hr < 0)
				{
					ReturnCodeRobAPI[] Exceptions;
					Exceptions = new ReturnCodeRobAPI[1];
					Exceptions[0] = ReturnCodeRobAPI.ENONEXISTENTNAME_IE;
					ExceptionHelp.GenerateException(this, "Get " + EventNames.MaxSize, (ReturnCodeRobAPI) hr, Exceptions, Adapt.GetLastError(_clientId, hr));
				}
				return mSize;
			}
			set
			{
			}
		}

		/// <summary>
		/// Clears all messages for the current domain.
		/// </summary>
		public void Clear()
		{
			// A negative id means the constructor's connection failed or the instance was
			// disposed.
			if (_clientId >= 0)
			{
				int hr  = 0;
				try
				{
					hr      = Adapt.ClearLog(_clientId);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, EventNames.Clear, e);
				}
				if (hr < 0)
				{
					ReturnCodeRobAPI[] Exceptions;
					Exceptions = new ReturnCodeRobAPI[2];
					Exceptions[0] = ReturnCodeRobAPI.ENONEXISTENTNAME_IE; 
					Exceptions[1] = ReturnCodeRobAPI.ERR_RMMP_ACCESS; 
					ExceptionHelp.GenerateException(this, EventNames.Clear, (ReturnCodeRobAPI) hr, Exceptions, Adapt.GetLastError(_clientId, hr));
				}
			}
			else
				ExceptionHelp.GenerateException(this, EventNames.Clear, "Not a valid eventlog connection.");
			// Listeners are told which domain was cleared, so IsDomainCleared lets them decide
			// whether the clear concerns them.
			OnClear(_domain);
		}

		/// <summary>
		/// Clears the complete eventlog and all corresponding domains.
		/// </summary>
		public void ClearAll()
		{
			if (_clientId >= 0)
			{
				int hr  = 0;
				try
				{
					hr      = Adapt.ClearAll(_clientId);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, EventNames.ClearAll, e);
				}
				if (hr < 0)
				{
					ReturnCodeRobAPI[] Exceptions;
					Exceptions = new ReturnCodeRobAPI[2];
					Exceptions[0] = ReturnCodeRobAPI.ENONEXISTENTNAME_IE; 
					Exceptions[1] = ReturnCodeRobAPI.ERR_RMMP_ACCESS;
					ExceptionHelp.GenerateException(this, EventNames.ClearAll, (ReturnCodeRobAPI) hr, Exceptions, Adapt.GetLastError(_clientId, hr));
				}
			}
			else
				ExceptionHelp.GenerateException(this, EventNames.ClearAll, "Not a valid eventlog connection.");
			// Reported as All, so IsDomainCleared returns true for every domain.
			OnClear(DomainType.All);
		}

		/// <summary>
		/// Gets the eventlog from the current sequence number.
		/// </summary>
		/// <returns>The EventList.</returns>
		public EventList GetEvents()
		{
			EventList eList;
			ReadMode mode;
			uint count;
			lock(_lockObj)
			{	
				eList	= null;
				try
				{
					mode  = ReadMode.Forward;
					count = _MaxSeqNo;
					// Position 0 reads the newest MAX_NO_EVENTS entries backward; otherwise
					// everything after _seqNo is read forward and the static GetEvents keeps only
					// the last MAX_NO_EVENTS.
					if (_seqNo == 0)
					{
						mode  = ReadMode.Backward;
						_seqNo = _MaxSeqNo;
						count = MAX_NO_EVENTS;
					}
					// _seqNo is passed by reference and updated to the position the controller
					// returns, so the next call continues from there.
					eList = GetEvents(_clientId, ref _seqNo, ref count, mode);
					if (_seqNo == _MaxSeqNo)
						_seqNo = 0;
				}
				catch (GeneralException e)
				{
					ExceptionHelp.ReThrowException(this, "GetEvents", e);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "GetEvents", e);
				}
			}
			return eList;
		}
	
		/// <summary>
		/// Gets the eventlog from the current sequence number and cadence.
		/// </summary>
		/// <param name="includeRestart">tells if the eventlog from a previous session shall be included or not.</param>
		/// <returns>The EventList.</returns>
		public EventList GetEvents(bool includeRestart)
		{
			EventList eList = null;
			try
			{
				eList = GetEvents();
				if (!includeRestart)
				{
					// Events before the last recent restart are dropped while the restart event
					// itself is kept; e.g. a restart found at index 3 removes indexes 0 to 2.
					int restart = FindRestartEvent(eList, _maxTime);
					if (restart >= 0)
					{
						eList.RemoveRange(0, restart);
					}
				}
			}
			catch (GeneralException e)
			{
                ExceptionHelp.ReThrowException(this, "GetEvents", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetEvents", e);
			}
			return eList;
		}

		/// <summary>
		/// Gets the eventlog from beginning to current sequence number and cadence.
		/// </summary>
		/// <returns>The EventList.</returns>
		public EventList GetAllEvents()
		{
			EventList eList = null;
			try
			{		
				lock(_lockObj)
				{						
					// The reset and the read happen under one hold of _lockObj; the nested lock in
					// GetEvents() re-enters it on the same thread, so no other reader can move
					// _seqNo in between.
					_seqNo = 0;
					eList = GetEvents();
				}				
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetAllEvents", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetAllEvents", e);
			}
			return eList;
		}

		/// <summary>
		/// Gets the eventlog from specified sequence number and cadence.
		/// Used internal.
		/// </summary>
		/// <param name="client"></param>
		/// <param name="seqNo">A sequence number.</param>
		/// <param name="count">The number of events to read.</param>
		/// <param name="mode">The read mode.</param>
		/// <returns>EventList with events from server.</returns>
		private static EventList GetEvents(int client, ref uint seqNo, ref uint count, ReadMode mode)
		{
			EventList eGetList = null;
			int hr = 0;
			try
			{
				int entrysize = 0;
				// sent_set carries the requested count in and the number of entries actually
				// returned out.
				uint sent_set = count;
				eGetList = new EventList();

				IntPtr pEvents;
				// The native call fills pEvents with a block of entries of entrysize bytes each
				// and moves seqNo to the new position.
				hr = Adapt.GetEvents(client, mode, ref seqNo, out pEvents, ref sent_set, ref entrysize);

				if (hr >= 0)
				{
					if (sent_set > 0 && pEvents.ToInt32() != 0)
					{
						uint first = 0;
						uint last  = sent_set;
						// When more entries arrive than asked for, the range is narrowed to count
						// entries; e.g. count 1000 and sent_set 1200 read forward give first 200
						// and last 1200, so 1000 iterations.
						if (sent_set > count)  // The answer is greater than expected.
						{
							if (mode == ReadMode.Forward)
							{
								first = sent_set - count;
								last  = sent_set;
							}
							else
							{
								first = 0;
								last  = count;
							}
						}

						IntPtr pEvent = pEvents;
						// The pointer starts at the beginning of the block and advances by
						// entrysize each iteration; entries that fail to convert are skipped but
						// still stepped over.
						for (uint i = first; i < last; i++)					
						{
							EventMessage eMsg;
							if (CreateEventMessage(pEvent, out eMsg) == ReturnCodes.RSLIB_S_OK)
								eGetList.Add(eMsg);
							// goto next position			
							Int64 ll = pEvent.ToInt64();
							ll = ll + entrysize;
							pEvent = new IntPtr(ll);
						}
						// The native block is released after the entries have been copied into
						// managed EventMessage objects.
						Adapt.FreeEvents(pEvents, sent_set);
					}
					// Example: 1250 entries read backward lose indexes 1000 to 1249, keeping the
					// first 1000; read forward they lose indexes 0 to 249, keeping the last 1000.
					if (eGetList.Count > MAX_NO_EVENTS)
					{
						int from = 0;
						if (mode == ReadMode.Backward)
							from = MAX_NO_EVENTS;
						else
							from = 0;
						eGetList.RemoveRange(from, eGetList.Count - MAX_NO_EVENTS);
					}
					// Backward results are reversed, so the list comes back in the opposite order
					// to the native read.
					if (mode == ReadMode.Backward)
						eGetList.Reverse(0, eGetList.Count);
					// count goes back to the caller as the number of entries in the returned list.
					count = (uint)eGetList.Count;
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("Dcl.Eventlog/EventLog.cs", "GetEvents", e);
			}
			if (hr < 0)
			{
				ReturnCodeRobAPI[] Exceptions; 
				Exceptions = new ReturnCodeRobAPI[1];
				Exceptions[0] = ReturnCodeRobAPI.ENONEXISTENTNAME_IE;
				ExceptionHelp.GenerateException("Dcl.Eventlog/EventLog.cs", "GetEvents", (ReturnCodeRobAPI) hr, Exceptions, Adapt.GetLastError(client, hr));
			}
			return eGetList;
		}

		/// <summary>
		/// Creates an EventMessage from RobEvent.
		/// </summary>
		/// <param name="src">IntPtr to the RobEvent data</param>
		/// <param name="msg">The generated EventMessage</param>
		/// <returns></returns>
		public static int CreateEventMessage(IntPtr src, out EventMessage msg)
		{
			int				hr    = 0;
			msg = null;
			try
			{
                // The native record is read according to the field order and types of RobEvent.
                RobEvent robEvent = (RobEvent) Marshal.PtrToStructure(src, typeof(RobEvent));
			
				object[] arguments = GetArguments(robEvent.Arguments, robEvent.NoArgs);
				EventType type;
				// Error and Warning map directly; every other native type, including StateChange
				// and Undefined, becomes Information.
				switch (robEvent.Type)
				{
					case RobEventType.Error:
						type = EventType.Error;
						break;
					case RobEventType.Warning:
						type = EventType.Warning;
						break;
					default:
						type = EventType.Information;
						break;
				}
				// The two 32-bit halves form a 64-bit file time; FTimeLow is unsigned, so it
				// widens without sign extension. Example: high 1 and low 5 give 0x100000005.
				long high    = ((long) robEvent.FTimeHigh) << 32;
				long filetime  = robEvent.FTimeLow | high;
				DateTime time = DateTime.FromFileTimeUtc(filetime);
				EventLog.DomainType dom = (DomainType) robEvent.Domain;
				msg = new EventMessage(type, dom, (int) robEvent.Number,
									time, arguments, robEvent.SeqNo);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("Eventlog.cs", "CreateEventMessage", e); 
			}
			return hr;
		}

		/// <summary>
		/// Creates a List with arguments from IntPtr
		/// </summary>
		/// <param name="src">IntPtr to argumants data</param>
		/// <param name="noargs"></param>
		/// <returns></returns>
		private static object[] GetArguments (IntPtr src, uint noargs)
		{
			// Five placeholders are prefilled, and any slot not overwritten keeps its placeholder;
			// an argument index of five or more falls outside the array, and that exception goes
			// to the catch below.
			object[] args = new object[]{"<arg1>", "<arg2>", "<arg3>", "<arg4>", "<arg5>"};
			try
			{
				IntPtr p = src;
				Int64 l  = p.ToInt64();
				for (uint i=0; i<noargs; i++)
				{
					// Each argument takes 8 bytes: a 4-byte type tag, then a 4-byte value read
					// through pArg.
					RobArgType type = (RobArgType) Marshal.ReadInt32(p);
					l += 4;
					IntPtr pArg = new IntPtr(l);
					switch (type)
					{
						case RobArgType.Float:
							float f;
							if (Adapt.GetFloat(pArg, out f) == ReturnCodes.RSLIB_S_OK)
								args[i] = f;
							else
								ExceptionHelp.GenerateException("EventLog.cs", "GetArguments", "GetFloat failed"); 
							break;
						case RobArgType.Long:
							args[i] = Marshal.ReadInt32(pArg);
							break;
						case RobArgType.String:
							// A string value is a 32-bit address of a UTF-16 string, which is read
							// up to its terminating null.
							int strPtr = Marshal.ReadInt32(pArg);						
							IntPtr strIntPtr = new IntPtr(strPtr);
							args[i] = Marshal.PtrToStringUni(strIntPtr);
							break;
					}
					// Unknown tags match no case but still advance past their 8 bytes.
					l += 4;
					p = new IntPtr(l);
				}
			}
			catch (Exception e)
			{
                ExceptionHelp.GenerateException("Eventlog.cs", "GetArguments", e);
			}
			return args;
		}

		/// <summary>
		/// Numeric tags as stored before each argument value in native memory.
		/// </summary>
		private enum RobArgType
		{
			Float  = 0,
			Long   = 1,
			String = 2,
		};

		private enum RobEventType
		{
			All          = 0,
			StateChange  = 1,
			Warning      = 2,
			Error        = 3,
			Undefined    = 4
		};

		/// <summary>
		/// Read with PtrToStructure, so the field order and types define how a native record is
		/// interpreted; C# structs default to sequential layout.
		/// </summary>
		private struct RobEvent
		{
			public RobEventType Type;
			public uint Domain;
			public uint Number;
			public uint NoArgs;
			public uint FTimeLow;
			public uint FTimeHigh;
			public int  SeqNo;
			public IntPtr Arguments;

			public RobEvent (RobEventType type)
			{
				// Only the type comes from the argument; Number starts at 1 and all other fields
				// at zero.
				Type        = type;
				Domain      = 0;
				Number      = 1;
				NoArgs      = 0;
				FTimeLow    = 0;
				FTimeHigh   = 0;
				SeqNo       = 0;
				Arguments   = new IntPtr();
			}
		};

		#region IDisposable Members

		void IDisposable.Dispose()
		{
			base.Dispose();
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			try
			{
				if(!this.IsDisposed)
				{
					try
					{
						lock (_lockRefCountObjects)
						{
							_refCount--;
							// Only the last live instance clears the shared handler lists, drops
							// the notification subscription and connection, and disposes the event
							// server.
							if (_refCount <= 0)
							{
								_refCount = 0;
								lock (_lockEvt)
								{
									_evt    = null;
									if (_dSub != null && _eServer != null)
										_eServer.Unsubscribe(_dSub);
									_dSub   = null;
									if (_eventId != -1)
										Adapt.Disconnect(_eventId);
									_eventId = -1;

									_evtLogCleared = null;
								}
								// Destroy event handler
								if (_eServer != null)
								{
									_eServer.Dispose();
									_eServer = null;
								}
							}
						}
						// Every instance closes its own domain connection regardless of the count.
						if (_clientId != -1)
							Adapt.Disconnect(_clientId);
						_clientId = -1;
					}
					finally
					{
						// The base disposal runs even if tearing down the shared state throws.
						base.Dispose(disposing);
					}
				}
			}
			catch(Exception e)
			{
                ExceptionHelp.HandleException(this, "Dispose", e);
			}
		}

		/// <summary>
		/// Connection id for this instance's domain; -1 while unconnected or after disposal.
		/// </summary>
		private int _clientId = -1;
	}
}
