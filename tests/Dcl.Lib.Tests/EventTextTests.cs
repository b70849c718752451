/*
 * Checks the texts that EventLog.Init reads from the copied registry, the enabled domains and
 * their descriptions, and how an EventText cache saves, loads and shows its texts. Init and Close
 * change state that every later EventLog sees, so the tests that call Init end with Close or check
 * the state after it.
 */
using System;
using System.IO;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.Tests
{
	public class EventTextTests : ControllerCopy
	{
		/// <summary>
		/// The log is disposed before the message is returned, so the message must keep its texts
		/// after the log is gone.
		/// </summary>
		private static EventMessage FirstEvent(EventLog.DomainType domain)
		{
			using (EventLog log = new EventLog(domain))
			{
				return (EventMessage) log.GetAllEvents()[0];
			}
		}

		[Fact]
		public void InitGivesTextsWithArgumentsUntilClose()
		{
			EventLog.Init("en");
			EventMessage msg = FirstEvent(EventLog.DomainType.Domain2);
			Assert.Equal("Network link WAN down", msg.Title);
			Assert.Equal("The network link WAN went down after 3 retries.", msg.Description);
			Assert.Equal("\r\nThe cable is unplugged.\r\nThe switch is off.", msg.Causes);
			Assert.Equal("The controller cannot be reached through WAN.", msg.Consequences);
			Assert.Equal("Check the cable and the switch of WAN.", msg.Actions);

			// After Close, new messages get empty titles and descriptions until Init is called
			// again.
			EventLog.Close();
			msg = FirstEvent(EventLog.DomainType.Domain1);
			Assert.Equal(string.Empty, msg.Title);
			Assert.Equal(string.Empty, msg.Description);

			EventLog.Init("en");
			msg = FirstEvent(EventLog.DomainType.Domain1);
			Assert.Equal("Operating mode changed to Auto", msg.Title);
			Assert.Equal("\r\nNo action is needed.", msg.Actions);
		}

		[Fact]
		public void InitWithALanguageThatHasNoFilesFails()
		{
			try
			{
				EventLog.Init("en");
				// A failed Init must not stop a later Init("en") from working; the finally closes
				// so the next test starts without texts.
				Assert.Throws<GeneralException>(delegate { EventLog.Init("xx"); });
				EventLog.Init("en");
				Assert.Equal("Network link WAN down", FirstEvent(EventLog.DomainType.Domain2).Title);
			}
			finally
			{
				EventLog.Close();
			}
		}

		[Fact]
		public void GivesEnabledDomainsAndTheirDescriptions()
		{
			EventLog.Init("en");
			EventLog.DomainType[] domains = { EventLog.DomainType.Domain1, EventLog.DomainType.Domain2, EventLog.DomainType.Domain3 };
			Assert.Equal(domains, EventLog.GetEnabledDomains());
			Assert.Equal("System", EventLog.GetEventLogDescription(EventLog.DomainType.Domain2));
			using (EventLog log = new EventLog(EventLog.DomainType.Domain3))
			{
				Assert.Equal("Hardware", log.Description);
			}
			Assert.Throws<GeneralException>(delegate { EventLog.GetEventLogDescription(EventLog.DomainType.Domain4); });
		}

		[Fact]
		public void TitleCacheLoadsWhatItSaved()
		{
			EventText titles = new EventText(21);
			titles.AddText(1, 10, "<Title>Mode</Title>");
			titles.AddText(20, 7, "<Title>Other</Title>");
			// The same domain and number again: the loaded cache still gives "Mode", so this later
			// text is not what gets saved.
			titles.AddText(1, 10, "<Title>Again</Title>");
			MemoryStream stream = new MemoryStream();
			titles.Save(new BinaryWriter(stream));

			EventText loaded = new EventText(21);
			stream.Position = 0;
			Assert.True(loaded.Load(new BinaryReader(stream)));
			Assert.Equal("<Title>Mode</Title>", loaded.GetText(EventLog.DomainType.Domain1, 10));
			Assert.Equal("<Title>Other</Title>", loaded.GetText(EventLog.DomainType.Domain20, 7));

			// Added after Save, so only the live cache holds 45, and Show lists it beside 10.
			titles.AddText(1, 45, "<Title>Restart</Title>");
			TextWriter console = Console.Out;
			StringWriter shown = new StringWriter();
			Console.SetOut(shown);
			try
			{
				titles.Show(EventLog.DomainType.Domain1);
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("Key: 10, Value: <Title>Mode</Title>", shown.ToString());
			Assert.Contains("Key: 45, Value: <Title>Restart</Title>", shown.ToString());

			// Only the first 10 bytes: Load returns false instead of throwing.
			Assert.False(new EventText(21).Load(new BinaryReader(new MemoryStream(stream.ToArray(), 0, 10))));
			// Domain 0 is refused with a GeneralException.
			Assert.Throws<GeneralException>(delegate { titles.AddText(0, 1, "<Title>None</Title>"); });
		}
	}
}
