namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Return codes of the library's own calls.
	/// </summary>
	internal abstract class ReturnCodes
	{
		public const int RSLIB_S_OK = 0;
	}

	/// <summary>
	/// The controller's failure codes: negative, the same numbers that the native adapter returns.
	/// </summary>
	internal enum ReturnCodeRobAPI
	{
		/// <summary>The event log, domain, client or attribute does not exist.</summary>
		ENONEXISTENTNAME_IE = unchecked((int) 0xC0048410),
		/// <summary>The controller refused to change the event log.</summary>
		ERR_RMMP_ACCESS = unchecked((int) 0xC0048411)
	}
}
