using System;

namespace DRAVEVIO.Robotics.Dcl.Internal
{
	/// <summary>
	/// Names of the EventLog members that its exceptions name.
	/// </summary>
	internal abstract class EventNames
	{
		public const string NewMsg = "NewMsg";
		public const string Domain = "Domain";
		public const string Size = "Size";
		public const string MaxSize = "MaxSize";
		public const string Clear = "Clear";
		public const string ClearAll = "ClearAll";
	}

	/// <summary>
	/// Base of the arguments of the Dcl events.
	/// </summary>
	internal class DclEventArgs : EventArgs
	{
	}
}
