using System;
using System.Diagnostics;

namespace RentaZo.Common
{
	/// <summary>
	/// Base of the processing jobs that run apart from the user interface.
	/// </summary>
	public abstract class AsyncProcessingBase
	{
		/// <summary>
		/// A problem the processing can go on after.
		/// </summary>
		public class ProcessingNoncriticalException : Exception
		{
			/// <summary>
			/// Reports the problem as a trace warning and returns, so the caller goes on with its
			/// work; nothing is thrown.
			/// </summary>
			public static void Throw(string message)
			{
				Trace.TraceWarning(message);
			}
		}
	}
}
