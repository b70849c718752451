/*
 * Runs EventLog against the per-test copy of the controller files that ControllerCopy makes, and
 * checks sizes, domain switches, reading events, clearing, and NewMsg delivery. NewMsg handlers
 * collect their arguments into a list that the test thread polls through WaitFor, so both sides
 * lock the list's SyncRoot. The last test also watches the process's threads to see whether the
 * thread named Dcl.EventServer ends once no EventLog is left.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.Tests
{
	public class EventLogTests : ControllerCopy
	{
		/// <summary>
		/// Holds the EventArgs passed to NewMsg in arrival order; SeqNos casts each one to
		/// EventMessage, so the asserts compare sequence numbers.
		/// </summary>
		private ArrayList _received = new ArrayList();
		/// <summary>
		/// The last arguments passed to EventLogCleared; ClearsOneDomainThenAll reads it after each
		/// clear.
		/// </summary>
		private EventLog.EventLogClearedArgs _cleared;

		private void OnNewMsg(object sender, EventArgs e)
		{
			// The same lock that WaitFor takes, so a poll never sees the list while an item is
			// being added.
			lock (_received.SyncRoot)
			{
				_received.Add(e);
			}
		}

		private void OnCleared(object sender, EventLog.EventLogClearedArgs e)
		{
			_cleared = e;
		}

		/// <summary>
		/// Whether the EventServer's thread ends within a second, by the thread names that Linux shows.
		/// </summary>
		private static bool ServerStops()
		{
			// Twenty polls 50 ms apart give about a second; /proc/self/task has one directory per
			// thread of this process, and its comm file holds the thread's name.
			for (int i = 0; i < 20; i++)
			{
				bool runs = false;
				foreach (string task in Directory.GetDirectories("/proc/self/task"))
				{
					// A thread can end between the listing and the read, so an IOException on its
					// comm file is ignored and that thread counts as gone.
					try
					{
						runs |= File.ReadAllText(Path.Combine(task, "comm")).Trim() == "Dcl.EventServer";
					}
					catch (IOException)
					{
					}
				}
				if (!runs)
					return true;
				Thread.Sleep(50);
			}
			return false;
		}

		[Fact]
		public void OpensDomainAndSwitchesDomain()
		{
			using (EventLog log = new EventLog(EventLog.DomainType.Domain1))
			{
				// The copied log holds 3 events in Domain1, 1 in Domain2 and 5 in all; each Domain
				// assignment changes what Size counts.
				Assert.Equal(3, log.Size);
				Assert.Equal(1000, log.MaxSize);
				log.Domain = EventLog.DomainType.Domain2;
				Assert.Equal(1, log.Size);
				log.Domain = EventLog.DomainType.All;
				Assert.Equal(5, log.Size);
			}
		}

		[Fact]
		public void DomainThatTheControllerLacksFails()
		{
			// Domain 25 has no log in the copy, so the expected message names the path under _dir
			// with the HResult ENONEXISTENTNAME_IE.
			GeneralException e = Assert.Throws<GeneralException>(delegate { new EventLog((EventLog.DomainType) 25); });
			Assert.Equal((int) ReturnCodeRobAPI.ENONEXISTENTNAME_IE, e.HResult);
			Assert.Equal(string.Format("The event log domain of {0}/EVENTLOGS/25 does not exist.", _dir), e.Message);

			using (EventLog log = new EventLog(EventLog.DomainType.Domain1))
			{
				// A failed switch is expected to keep the earlier domain and its size.
				e = Assert.Throws<GeneralException>(delegate { log.Domain = EventLog.DomainType.NoOfDomains; });
				Assert.Equal((int) ReturnCodeRobAPI.ENONEXISTENTNAME_IE, e.HResult);
				Assert.Equal(EventLog.DomainType.Domain1, log.Domain);
				Assert.Equal(3, log.Size);
			}
		}

		[Fact]
		public void ReadsAllEventsThenOnlyNewOnes()
		{
			using (EventLog log = new EventLog(EventLog.DomainType.Domain1))
			{
				EventList events = log.GetAllEvents();
				// Domain1 holds the sequence numbers 1, 3 and 5; copying an EventMessage keeps its
				// SequenceNumber.
				Assert.Equal(new int[] { 1, 3, 5 }, SeqNos(events));
				EventMessage msg = (EventMessage) events[0];
				Assert.Equal(EventType.Information, msg.Type);
				Assert.Equal(EventLog.DomainType.Domain1, msg.Domain);
				Assert.Equal(10, msg.Number);
				Assert.Equal(new DateTime(2026, 12, 1, 7, 55, 0, DateTimeKind.Utc), msg.Time);
				Assert.Equal("Auto", msg.Arguments[0]);
				Assert.Equal(1, new EventMessage(msg).SequenceNumber);

				// After GetAllEvents, GetEvents is expected to return only what was appended since
				// and belongs to this domain: of 6 and 7, only 7, and nothing on the next call.
				Append("6|2|2|130|2026-12-01T08:01:30|s:LAN|i:1");
				Append("7|3|1|10|2026-12-01T08:01:30|s:Auto");
				Assert.Equal(new int[] { 7 }, SeqNos(log.GetEvents()));
				Assert.Empty(log.GetEvents());

				log.Domain = EventLog.DomainType.Domain3;
				msg = (EventMessage) log.GetAllEvents()[0];
				Assert.Equal(EventType.Error, msg.Type);
				// Arguments keep their types: the integer 2 and the float 81.5.
				Assert.Equal(2, msg.Arguments[0]);
				Assert.Equal(81.5f, msg.Arguments[1]);

				// GetEvents(false) leaves out the events before a recent restart.
				log.Domain = EventLog.DomainType.All;
				// The list starts at 3, so events 1 and 2 count as being before the restart.
				Assert.Equal(new int[] { 3, 4, 5, 6, 7 }, SeqNos(log.GetEvents(false)));
			}
		}

		[Fact]
		public void ClearsOneDomainThenAll()
		{
			using (EventLog log = new EventLog(EventLog.DomainType.Domain1))
			using (EventLog other = new EventLog(EventLog.DomainType.Domain2))
			{
				// The asserts follow Clear at once, so the event must be raised before Clear
				// returns.
				log.EventLogCleared += new EventLog.EventLogClearedEventHandler(OnCleared);
				log.Clear();
				Assert.Equal(0, log.Size);
				Assert.Equal(1, other.Size);
				Assert.True(_cleared.IsDomainCleared(EventLog.DomainType.Domain1));
				Assert.False(_cleared.IsDomainCleared(EventLog.DomainType.Domain2));

				// Only log subscribed, yet _cleared changes here, so clearing through one EventLog
				// reaches the handlers added through another.
				other.ClearAll();
				other.Domain = EventLog.DomainType.All;
				Assert.Equal(0, other.Size);
				Assert.True(_cleared.IsDomainCleared(EventLog.DomainType.Domain2));
			}
		}

		[Fact]
		public void NewMsgPassesEventsFromTheRestartOnThenNewOnes()
		{
			// With the count started from the beginning, subscribing is expected to pass events 3,
			// 4 and 5 at once, then 6 when it is appended.
			EventLog.StartSeqNoFromBeginning();
			using (EventLog log = new EventLog(EventLog.DomainType.Domain1))
			{
				EventHandler handler = new EventHandler(OnNewMsg);
				log.NewMsg += handler;
				Assert.True(WaitFor(_received, 3));
				Append("6|2|2|130|2026-12-01T08:03:00|s:LAN|i:1");
				Assert.True(WaitFor(_received, 4));
				Assert.Equal("LAN", ((EventMessage) _received[3]).Arguments[0]);

				// After removal, event 7 must not arrive; the one-second sleep gives the server
				// several polls to deliver it if it would.
				log.NewMsg -= handler;
				Append("7|2|2|130|2026-12-01T08:04:00|s:LAN|i:2");
				Thread.Sleep(1000);
				Assert.Equal(new int[] { 3, 4, 5, 6 }, SeqNos(_received));
			}
		}

		[Fact]
		public void NewMsgPassesNoOldEventsWithoutARecentRestart()
		{
			// Event 6 is appended before the log opens, so subscribing passes no older events and
			// only 7 arrives.
			Append("6|1|1|10|2026-12-01T08:05:00|s:Auto");
			EventLog.StartSeqNoFromBeginning();
			using (EventLog log = new EventLog(EventLog.DomainType.Domain1))
			{
				log.NewMsg += new EventHandler(OnNewMsg);
				Thread.Sleep(1000);
				Append("7|1|1|10|2026-12-01T08:06:00|s:Manual");
				Assert.True(WaitFor(_received, 1));
				Assert.Equal(new int[] { 7 }, SeqNos(_received));
			}
		}

		[Fact]
		public void DisposingTheLastEventLogDisconnectsAndStopsTheServer()
		{
			EventLog.StartSeqNoFromBeginning();
			// This construction fails, and the server is still expected to stop once the two logs
			// below are disposed.
			Assert.Throws<GeneralException>(delegate { new EventLog(EventLog.DomainType.NoOfDomains); });
			EventLog first = new EventLog(EventLog.DomainType.Domain1);
			EventLog last = new EventLog(EventLog.DomainType.Domain2);
			first.NewMsg += new EventHandler(OnNewMsg);
			Assert.True(WaitFor(_received, 3));
			// While any EventLog lives, the server thread keeps running.
			Assert.False(ServerStops());

			((IDisposable) first).Dispose();
			// The handler added through first still gets event 6 while last lives, so disposing
			// one log does not remove its NewMsg handlers.
			Append("6|2|2|130|2026-12-01T08:03:00|s:LAN|i:1");
			Assert.True(WaitFor(_received, 4));

			((IDisposable) last).Dispose();
			// Disposing the last log ends the server thread, and Size and Clear on a disposed log
			// throw.
			Assert.True(ServerStops());
			Assert.Throws<GeneralException>(delegate { int size = last.Size; });
			Assert.Throws<GeneralException>(delegate { last.Clear(); });
		}
	}
}
