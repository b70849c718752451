using System;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Turns the exceptions that the Dcl classes meet into GeneralExceptions, and traces those that they handle.
	/// </summary>
	internal abstract class ExceptionHelp
	{
		/// <summary>
		/// Throws a GeneralException as it is, and any other exception wrapped in a GeneralException.
		/// </summary>
		/// <param name="source">The object, or the file name, where the exception was met.</param>
		/// <param name="method">The method where the exception was met.</param>
		/// <param name="e">The exception.</param>
		public static void GenerateException(object source, string method, Exception e)
		{
			GenerateException(source, method, e, null);
		}

		/// <summary>
		/// As GenerateException(source, method, e), with more information on what failed.
		/// </summary>
		public static void GenerateException(object source, string method, Exception e, string info)
		{
			if (e is GeneralException)
				throw e;
			string name = SourceName(source);
			string message = e.Message;
			if (info != null)
				message = string.Format("{0} ({1})", message, info);
			throw new GeneralException(string.Format("{0}.{1}: {2}", name, method, message), method, name, e);
		}

		/// <summary>
		/// Throws a GeneralException with the message.
		/// </summary>
		public static void GenerateException(object source, string method, string message)
		{
			throw new GeneralException(message, method, SourceName(source));
		}

		/// <summary>
		/// Throws a GeneralException for a failed controller call: its HResult is the return code
		/// and its message the controller's error text.
		/// </summary>
		/// <param name="codes">The return codes that the caller expects from the call.</param>
		public static void GenerateException(object source, string method, ReturnCodeRobAPI code, ReturnCodeRobAPI[] codes, string errorText)
		{
			GeneralException e = new GeneralException(errorText, method, SourceName(source));
			e.HResult = (int) code;
			throw e;
		}

		/// <summary>
		/// Throws the exception again.
		/// </summary>
		public static void ReThrowException(object source, string method, GeneralException e)
		{
			throw e;
		}

		/// <summary>
		/// Traces an exception that the caller has handled.
		/// </summary>
		public static void HandleException(object source, string method, Exception e)
		{
			HandleException(source, method, e, null);
		}

		/// <summary>
		/// Traces an exception that the caller has handled, with more information on what failed.
		/// </summary>
		public static void HandleException(object source, string method, Exception e, string info)
		{
			NetTrace.Write("[Dcl] {0}.{1} handled {2}: {3} {4}\n", SourceName(source), method, e.GetType().Name, e.Message, info);
		}

		/// <summary>
		/// Traces a system exception that the caller has handled.
		/// </summary>
		public static void TraceHandledSystemExceptions(object source, string method, Exception e, string info)
		{
			HandleException(source, method, e, info);
		}

		private static string SourceName(object source)
		{
			if (source is string)
				return (string) source;
			return source.GetType().Name;
		}
	}
}
