using System;
using System.IO;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Reaches the files on the controller's volumes.
	/// </summary>
	internal class FileSystem : DclBase
	{
		/// <summary>
		/// The HResult of a GeneralException for a controller file that does not exist.
		/// </summary>
		internal const int FILE_NOT_FOUND = -1073478141;

		public FileSystem()
		{
			// Url is fixed at construction, while ConvertFilePath reads ControllerUrl on every
			// call.
			Url = ControllerUrl;
		}

		/// <summary>
		/// Turns a path on a controller volume, "(NAME$)/rest", into "ControllerUrl/NAME/rest".
		/// </summary>
		/// <param name="path">The path on the controller.</param>
		/// <returns>The path of the file.</returns>
		public string ConvertFilePath(string path)
		{
			string converted = path;
			try
			{
				// For "(HOME$)/a.txt", end is 5, giving ControllerUrl + "/HOME" + "/a.txt". A path
				// without a leading "(" or without "$)" is returned unchanged.
				int end = path.IndexOf("$)");
				if (path.StartsWith("(") && end > 0)
					converted = ControllerUrl + "/" + path.Substring(1, end - 1) + path.Substring(end + 2);
			}
			catch (Exception e)
			{
				// A null path lands here as a NullReferenceException.
				ExceptionHelp.GenerateException(this, "ConvertFilePath", e);
			}
			return converted;
		}

		/// <summary>
		/// Copies a controller file to a local path.
		/// </summary>
		/// <param name="source">The path on the controller.</param>
		/// <param name="destination">The local path.</param>
		public void GetFileUsingPath(string source, string destination)
		{
			string path = ConvertFilePath(source);
			// Existence is checked first so that a missing file reports FILE_NOT_FOUND with the
			// controller path rather than the converted one.
			if (!File.Exists(path))
				ExceptionHelp.GenerateException(this, "GetFileUsingPath", (ReturnCodeRobAPI) FILE_NOT_FOUND, null, string.Format("The controller file '{0}' does not exist.", source));
			try
			{
				// An existing destination file is overwritten.
				File.Copy(path, destination, true);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetFileUsingPath", e);
			}
		}
	}
}
