using System;
using System.Diagnostics;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Writes the library's trace messages.
	/// </summary>
	internal abstract class NetTrace
	{
		public static void Write(string format, params object[] args)
		{
			Trace.Write(string.Format(format, args));
		}
	}

	/// <summary>
	/// Writes the library's console messages.
	/// </summary>
	internal abstract class DclConsole
	{
		public static void WriteLine(string format, params object[] args)
		{
			Console.WriteLine(format, args);
		}
	}
}
