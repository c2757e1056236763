using System;
using System.Collections;

namespace Bridarix.EditBox
{
	/// <summary>
	/// Measures a period of time. For testing purposes.
	/// </summary>
	public class Meter
	{
		public Meter()
		{
#if TEST_MODE
			measures = new ArrayList();
#endif
		}
#if TEST_MODE
		ArrayList measures;
#endif
		public struct MeasurementResult {
			public int count;
			public int total;
			public int average;
			public int maximum;
			public int minimum;
		}
		public void Clear() {
#if TEST_MODE
			measures.Clear();
#endif
		}
		public void Start()
		{
#if TEST_MODE			
			measures.Add (Environment.TickCount );
#endif
		}
		public void Stop()
		{
#if TEST_MODE
			measures[measures.Count-1] = Environment.TickCount- ((int) measures[measures.Count-1] );
#endif
		}
		public MeasurementResult Calculate()
		{
#if TEST_MODE
		     
			MeasurementResult res;
			res.count = measures.Count;
			res.total = 0;
			res.maximum =-1;
			res.minimum = 2000000000;
			foreach(int i in measures ) 
			{
				res.total +=i;
				if (i > res.maximum) res.maximum = i;
				if (i< res.minimum)
					res.minimum = i;
			}
			res.average = res.total/res.count;
			return res;
#else
			return default(MeasurementResult);
#endif
		}
	}
}
