/*
 * Pairs a read-only data object with a timestamp that callers can set.
 */
using System;

namespace RentaZo.Common
{
	public interface IDataWithTimestamp
	{
		DateTime Timestamp { get;  set;}
		object Data { get;  }

	}
}
