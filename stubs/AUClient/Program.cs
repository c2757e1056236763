// Stand-in for AUClient.exe, the product's updater, which is not part of this code.
// It only records the arguments it was started with, one run per line, in AUClient.log beside itself.
using System;
using System.IO;

static class Program
{
	static void Main(string[] args)
	{
		string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AUClient.log");
		File.AppendAllText(log, string.Join(" ", args) + Environment.NewLine);
	}
}
