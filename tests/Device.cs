using System;
using System.IO;
using Xunit;

// The stand-in holds one device per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelnoLin.Tests
{
	/// <summary>
	/// Describes the stand-in's device in a settings file of the test's own.
	/// </summary>
	internal static class Device
	{
		public static string Use(params string[] lines)
		{
			string path = Path.GetTempFileName();
			File.WriteAllLines(path, lines);
			Environment.SetEnvironmentVariable("STANDIN_DEVICE", path);
			return path;
		}
	}
}
