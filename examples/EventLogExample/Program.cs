using System;

namespace DRAVEVIO.Robotics.Dcl.Examples
{
	/// <summary>
	/// Shows a controller's event log: its domains, its events, and each new message until Enter is pressed.
	/// Arguments: the controller (default stubs/controller), the language (default en), the domain (default 0: all).
	/// </summary>
	internal class Program
	{
		private static void Main(string[] args)
		{
			DclBase.ControllerUrl = args.Length > 0 ? args[0] : "stubs/controller";
			EventLog.Init(args.Length > 1 ? args[1] : "en");

			foreach (EventLog.DomainType domain in EventLog.GetEnabledDomains())
				Console.WriteLine("Domain {0}: {1}", (int) domain, EventLog.GetEventLogDescription(domain));

			EventLog log = new EventLog((EventLog.DomainType) (args.Length > 2 ? int.Parse(args[2]) : 0));
			Console.WriteLine("Size {0} of {1}", log.Size, log.MaxSize);
			foreach (EventMessage msg in log.GetAllEvents())
				Print(msg);

			log.NewMsg += new EventHandler(OnNewMsg);
			Console.WriteLine("Waiting for new messages; press Enter to end.");
			Console.ReadLine();
			((IDisposable) log).Dispose();
			EventLog.Close();
		}

		private static void OnNewMsg(object sender, EventArgs e)
		{
			Console.Write("New message: ");
			Print((EventMessage) e);
		}

		private static void Print(EventMessage msg)
		{
			Console.WriteLine("{0} {1} {2:u} {3}: {4}", msg.SequenceNumber, msg.Type, msg.Time, msg.Title, msg.Description);
		}
	}
}
