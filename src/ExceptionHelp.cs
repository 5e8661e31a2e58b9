using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Reports the errors that the library catches. Every method writes one trace line; only
	/// ReThrowException lets the error go on.
	/// </summary>
	public static class ExceptionHelp
	{
		/// <summary>
		/// Traces an error and returns. Callers that want the error to go on write "throw;" after it.
		/// </summary>
		/// <param name="src">The object or the file name that caught the error.</param>
		/// <param name="method">The method that caught it.</param>
		/// <param name="ex">The error.</param>
		/// <param name="message">An optional text for the trace.</param>
		public static void GenerateException(object src, string method, Exception ex, string message = null)
		{
			Trace("Error", src, method, ex, message);
		}

		/// <summary>
		/// Traces an error and throws the same exception object again, with its stack and HResult.
		/// </summary>
		/// <param name="src">The object or the file name that caught the error.</param>
		/// <param name="method">The method that caught it.</param>
		/// <param name="ex">The error.</param>
		/// <param name="message">An optional text for the trace.</param>
		public static void ReThrowException(object src, string method, Exception ex, string message = null)
		{
			Trace("Error", src, method, ex, message);
			ExceptionDispatchInfo.Capture(ex).Throw();
		}

		/// <summary>
		/// Traces an error that the caller has handled.
		/// </summary>
		public static void HandleException(object src, string method, Exception ex)
		{
			Trace("Handled", src, method, ex, null);
		}

		/// <summary>
		/// Traces a system error that nobody handles further.
		/// </summary>
		public static void TraceUnhandledSystemExceptions(object src, string method, Exception ex)
		{
			Trace("Unhandled", src, method, ex, null);
		}

		/// <summary>
		/// Traces a system error that the caller has handled, with a text of its own.
		/// </summary>
		public static void TraceHandledSystemExceptions(object src, string method, Exception ex, string message)
		{
			Trace("Handled", src, method, ex, message);
		}

		private static void Trace(string kind, object src, string method, Exception ex, string message)
		{
			string source = src as string ?? (src == null ? string.Empty : src.GetType().Name);
			NetTrace.Write("[{0}] {1}.{2}: {3}{4}\n", kind, source, method,
				message == null ? string.Empty : message + " ", ex == null ? string.Empty : ex.GetType().Name + ": " + ex.Message);
		}
	}

	/// <summary>
	/// Writes the library's trace lines to System.Diagnostics.Trace.
	/// </summary>
	public static class NetTrace
	{
		/// <summary>
		/// Writes a formatted text; without arguments the text is written as it is.
		/// </summary>
		public static void Write(string format, params object[] args)
		{
			System.Diagnostics.Trace.Write(args == null || args.Length == 0 ? format : string.Format(format, args));
		}
	}

	/// <summary>
	/// Writes the library's warnings to standard error.
	/// </summary>
	public static class DclConsole
	{
		/// <summary>
		/// Writes a formatted line to standard error.
		/// </summary>
		public static void WriteLine(string format, params object[] args)
		{
			Console.Error.WriteLine(args == null || args.Length == 0 ? format : string.Format(format, args));
		}
	}
}

namespace DRAVEVIO.Robotics.Diagnostics
{
	/// <summary>
	/// Keeps weak references to the library's objects so that live ones can be counted.
	/// </summary>
	public static class ObjectTracker
	{
		private static readonly List<WeakReference> _objects = new List<WeakReference>();
		private static int _pruneAt = 64;

		/// <summary>
		/// Registers an object; references to objects already collected are dropped.
		/// </summary>
		public static void Add(object obj)
		{
			lock (_objects)
			{
				if (_objects.Count >= _pruneAt)
				{
					_objects.RemoveAll(r => !r.IsAlive);
					_pruneAt = Math.Max(64, _objects.Count * 2);
				}
				_objects.Add(new WeakReference(obj));
			}
		}
	}
}
