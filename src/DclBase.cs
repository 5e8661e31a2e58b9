using System;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Base class of the library's controller objects: each has a URL on the controller and is
	/// disposed once.
	/// </summary>
	public class DclBase : IDisposable
	{
		private string _url = ControllerUrl;
		private bool _isDisposed;

		/// <summary>
		/// Gets the URL of the controller that the library works on.
		/// </summary>
		public static string ControllerUrl
		{
			get { return RapidObjectInfoBase.DefaultControllerID; }
		}

		/// <summary>
		/// Gets or sets the URL of this object; it starts as the controller URL.
		/// </summary>
		public string Url
		{
			get { return _url; }
			set { _url = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the object has been disposed.
		/// </summary>
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		/// <summary>
		/// Releases the object.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the object; derived classes release their own resources first.
		/// </summary>
		/// <param name="disposing">True when called from Dispose.</param>
		protected virtual void Dispose(bool disposing)
		{
			_isDisposed = true;
		}
	}
}
