/*
 * Holds event log file paths as an ArrayList whose string Add reports failures through
 * ExceptionHelp.
 */
using System;
using System.Collections;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// List of event log file paths.
	/// </summary>
	public class EventLogFiles: ArrayList
	{
		public EventLogFiles()
		{
			DRAVEVIO.Robotics.Diagnostics.ObjectTracker.Add(this);
		}

		public int Add(string path)
		{
			// Stays 0 if base.Add throws and GenerateException returns instead of throwing.
			int index = 0;
			try
			{
				index = base.Add(path);
			}
			catch(Exception e)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "Add", e);
			}
			return index;
		}
	}
}
