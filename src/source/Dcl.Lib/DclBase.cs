using System;
using System.Diagnostics;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// The kinds of controller that the library talks to.
	/// </summary>
	internal enum ControllerType
	{
		Normal,
		Conceal
	}

	/// <summary>
	/// Base of the Dcl classes that talk to the controller.
	/// </summary>
	internal abstract class DclBase : IDisposable
	{
		private static string _controllerUrl = string.Empty;
		private static uint _clientId = (uint) Process.GetCurrentProcess().Id;
		private string _url = string.Empty;
		private bool _isDisposed = false;

		/// <summary>
		/// Gets and sets the controller that the library talks to: the library's one setting, set by the caller.
		/// </summary>
		public static string ControllerUrl
		{
			get
			{
				return _controllerUrl;
			}
			set
			{
				_controllerUrl = value;
			}
		}

		/// <summary>
		/// Gets the kind of the controller.
		/// </summary>
		public static ControllerType ControllerType
		{
			get
			{
				return ControllerType.Normal;
			}
		}

		/// <summary>
		/// Gets the number that identifies this process to the controller.
		/// </summary>
		public static uint ClientID
		{
			get
			{
				return _clientId;
			}
		}

		/// <summary>
		/// Gets and sets the controller resource that this object talks to.
		/// </summary>
		public string Url
		{
			get
			{
				return _url;
			}
			set
			{
				_url = value;
			}
		}

		/// <summary>
		/// Gets whether the object is disposed.
		/// </summary>
		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}

		/// <summary>
		/// Releases the object's resources, once.
		/// </summary>
		public void Dispose()
		{
			if (!_isDisposed)
			{
				Dispose(true);
				_isDisposed = true;
			}
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	/// <summary>
	/// Base of the Dcl classes that hold data on the pendant, with no controller connection.
	/// </summary>
	internal abstract class FPBase
	{
	}
}
