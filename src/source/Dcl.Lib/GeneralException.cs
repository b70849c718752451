using System;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// The exception that the Dcl classes throw.
	/// </summary>
	internal class GeneralException : Exception
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="message">What failed.</param>
		/// <param name="method">The method where it failed.</param>
		/// <param name="file">The file, or the class, where it failed.</param>
		public GeneralException(string message, string method, string file) : this(message, method, file, null)
		{
		}

		/// <summary>
		/// Constructor, with the exception that caused this one.
		/// </summary>
		public GeneralException(string message, string method, string file, Exception inner) : base(message, inner)
		{
			Source = string.Format("{0} {1}", file, method);
		}
	}

	/// <summary>
	/// A GeneralException for a fault inside the library.
	/// </summary>
	internal class InternalException : GeneralException
	{
		public InternalException(string message, string method, string file) : base(message, method, file)
		{
		}
	}
}
