using System;
using System.Collections;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Dcl.Tests
{
	/// <summary>
	/// Gives each test its own copy of the stand-in controller's event log and registry, and points
	/// ControllerUrl at it; the texts are read from the copy of stubs/controller in the output folder.
	/// </summary>
	public abstract class ControllerCopy : IDisposable
	{
		protected string _dir;

		protected ControllerCopy()
		{
			// xUnit builds a new instance per test, so every test gets its own folder.
			_dir = Path.Combine(Path.GetTempPath(), "dcl-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(_dir, "INTERNAL"));
			// These relative paths resolve against the working directory, which must be the output
			// folder.
			File.Copy("stubs/controller/EVENTLOGS", Path.Combine(_dir, "EVENTLOGS"));
			File.Copy("stubs/controller/INTERNAL/elogtext_registry.xml", Path.Combine(_dir, "INTERNAL/elogtext_registry.xml"));
			// ControllerUrl is static and shared by all tests, which is why test parallelization
			// is disabled for the assembly.
			DclBase.ControllerUrl = _dir;
		}

		/// <summary>
		/// Appends an event to the log, as the controller would.
		/// </summary>
		protected void Append(string line)
		{
			File.AppendAllText(Path.Combine(_dir, "EVENTLOGS"), line + "\n");
		}

		/// <summary>
		/// Waits five seconds at the most until the list holds count items.
		/// </summary>
		protected static bool WaitFor(ArrayList list, int count)
		{
			// 100 polls of 50 ms give five seconds at most.
			for (int i = 0; i < 100; i++)
			{
				// Count is read under the same SyncRoot that the handlers lock while adding.
				lock (list.SyncRoot)
				{
					if (list.Count >= count)
						return true;
				}
				Thread.Sleep(50);
			}
			return false;
		}

		protected static int[] SeqNos(ArrayList events)
		{
			int[] seqNos = new int[events.Count];
			for (int i = 0; i < seqNos.Length; i++)
				seqNos[i] = ((EventMessage) events[i]).SequenceNumber;
			return seqNos;
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}
	}
}
