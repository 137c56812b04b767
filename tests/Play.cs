using System;
using System.IO;
using Xunit;
using ZenRecycle.Example;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenRecycle.Tests;

/// <summary>Each test starts a new world through the example and plays typed commands.</summary>
public abstract class Play
{
	protected Play() => NewWorld();

	protected static void NewWorld() => Capture(World.Start);

	/// <summary>Runs the commands and returns what was printed.</summary>
	protected static string Do(params string[] lines) => Capture(() => Array.ForEach(lines, World.Run));

	private static string Capture(Action action)
	{
		var output = new StringWriter();
		var console = Console.Out;
		Console.SetOut(output);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return output.ToString();
	}
}
