// Each test runs a script through the stand-in host after it loads both parts and the Hospitality replacement.
using System.Reflection;
using HarmonyLib;
using Host;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

public class HostTests
{
	static readonly string loadLog = Capture(() =>
	{
		var root = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(root, "001_WelbeVik"))) root = Path.GetDirectoryName(root);
		Program.Load(new[] { "001_WelbeVik", "002_GoSwimmingTestPatch", "stubs/Hospitality" }.Select(m => Path.Combine(root, m)));
	});

	static string Capture(Action run)
	{
		var old = Console.Out;
		var w = new StringWriter();
		Console.SetOut(w);
		try { run(); } finally { Console.SetOut(old); }
		return w.ToString();
	}

	static string Run(string script) => loadLog + Capture(() => Program.Run(new StringReader(script)));

	[Fact]
	public void BothPartsLoad()
	{
		Assert.Equal("", loadLog);
		var defOf = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("WelbeVik.GM_DefOf")).Single(t => t != null);
		Assert.All(defOf.GetFields(BindingFlags.Public | BindingFlags.Static), f => Assert.NotNull(f.GetValue(null)));
		Assert.NotNull(JobDefOf.GoSwimming.modExtensions.Single());
		Assert.True(Harmony.HasAnyPatches("WelbeVikMod"));
		Assert.True(Harmony.HasAnyPatches("ExampleModder.Swimming"));
		Assert.Equal(7, Harmony.GetAllPatchedMethods().Count());
	}
}
