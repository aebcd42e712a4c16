// Each test runs a script through the stand-in host after it loads both parts and the Hospitality replacement.
using System.Reflection;
using HarmonyLib;
using Host;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Every test reads and replaces the shared static Program.map and Console.Out, which is why the
/// assembly turns off parallel test runs.
/// </summary>
public class HostTests
{
	/// <summary>
	/// Loading runs once, when the class is first used. It climbs from the test binary folder until
	/// it finds a folder holding 001_WelbeVik, and it keeps whatever Load wrote to the console.
	/// </summary>
	static readonly string loadLog = Capture(() =>
	{
		var root = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(root, "001_WelbeVik"))) root = Path.GetDirectoryName(root);
		Program.Load(new[] { "001_WelbeVik", "002_GoSwimmingTestPatch", "stubs/Hospitality" }.Select(m => Path.Combine(root, m)));
	});

	/// <summary>
	/// Console.Out is put back in finally, so a throwing action still leaves later output going to
	/// the real console.
	/// </summary>
	static string Capture(Action run)
	{
		var old = Console.Out;
		var w = new StringWriter();
		Console.SetOut(w);
		try { run(); } finally { Console.SetOut(old); }
		return w.ToString();
	}

	/// <summary>
	/// Prefixing the load output makes any message written during loading appear in every test's
	/// output as well.
	/// </summary>
	static string Run(string script) => loadLog + Capture(() => Program.Run(new StringReader(script)));

	[Fact]
	public void BothPartsLoad()
	{
		// An empty string means loading wrote nothing to the console.
		Assert.Equal("", loadLog);
		var defOf = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("WelbeVik.GM_DefOf")).Single(t => t != null);
		Assert.All(defOf.GetFields(BindingFlags.Public | BindingFlags.Static), f => Assert.NotNull(f.GetValue(null)));
		Assert.NotNull(JobDefOf.GoSwimming.modExtensions.Single());
		Assert.True(Harmony.HasAnyPatches("WelbeVikMod"));
		Assert.True(Harmony.HasAnyPatches("ExampleModder.Swimming"));
		// This counts patched methods, not patches, so a method patched under both ids counts
		// once.
		Assert.Equal(7, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Any(o => o is "WelbeVikMod" or "ExampleModder.Swimming")));
	}

	// Test code only: makes the Odyssey purchase check answer true while the action runs.
	static string BehindOdyssey(Func<string> run)
	{
		var harmony = new Harmony("tests.odyssey");
		harmony.Patch(AccessTools.Method(typeof(ModLister), nameof(ModLister.CheckOdyssey)), new HarmonyMethod(typeof(HostTests), nameof(Owned)));
		// Unpatching in finally keeps the check unpatched for tests that run later, even if the
		// action throws.
		try { return run(); } finally { harmony.UnpatchAll("tests.odyssey"); }
	}

	/// <summary>
	/// As a Harmony prefix, setting __result and returning false skips the original method, so the
	/// check reports true.
	/// </summary>
	static bool Owned(ref bool __result)
	{
		__result = true;
		return false;
	}

	[Fact]
	public void DrillTurnsGroundIntoHotSpringUntilSwitchedOffAndKeepsProgress()
	{
		// The second map is built fresh and gets its progress only from drill.xml, saved after the
		// second batch of ticks. The slice from the last GM_WaterDrill onward therefore checks the
		// reloaded drill.
		var o = Run("map 7 6\nterrain HotSpring 0 0 6 0\nthing GM_WaterDrill 3 2\npawn Bob 3 5\ntick 10010\nshow\ntick 2500\nsave drill.xml\nshow\nflick 3 2\ntick 1\nshow\n"
			+ "map 7 6\nterrain HotSpring 0 0 6 0\nthing GM_WaterDrill 3 2\nload drill.xml\nshow");
		// The ground starts as one row of seven HotSpring cells at z=0, and the expected row keeps
		// H only at x=3, the drill's column.
		Assert.Contains("SSSHSSS", o);
		Assert.Contains("Progress to next portion: 25%", o);
		Assert.Contains("Bob (3, 1) job GM_OperateWaterDrill", o);
		Assert.Contains("Bob (3, 1) job none", o);
		Assert.Contains("Progress to next portion: 25%", o[o.LastIndexOf("GM_WaterDrill")..]);
	}

	[Fact]
	public void DrillStopsWhenNoCellIsLeft()
	{
		var o = Run("map 5 5\nterrain HotSpring 0 0 4 4\nthing GM_WaterDrill 2 2\npawn Bob 0 4\ntick 30\nshow");
		Assert.Contains("Bob (0, 4) job none", o);
	}

	[Fact]
	public void FeeButtonsChangeTheFeeAndItIsSaved()
	{
		// One click up gives 15, and three clicks down give 0. The auto button then sets the saved
		// fee, 30, which the fresh marker on the second map must read back from fee.xml.
		var o = Run("map 3 3\nthing GM_PoolMarker 1 1\ngizmo up 1 1\nshow\ngizmo down 1 1\ngizmo down 1 1\ngizmo down 1 1\nshow\ngizmo auto 1 1\nsave fee.xml\n"
			+ "map 3 3\nthing GM_PoolMarker 1 1\nload fee.xml\nshow");
		Assert.Contains("<rentalFee>15</rentalFee>", o);
		Assert.Contains("<rentalFee>0</rentalFee>", o);
		Assert.Contains("<rentalFee>30</rentalFee>", o[o.LastIndexOf("GM_PoolMarker")..]);
		// Both markers are selected, and only the first of grouped gizmos is drawn, yet the second
		// marker must also reach 15.
		o = Run("map 4 3\nthing GM_PoolMarker 1 1\nthing GM_PoolMarker 2 1\ngizmo up 1 1 2 1\nshow");
		Assert.Contains("GM_PoolMarker (2, 1) x1  <rentalFee>15</rentalFee>", o);
	}

	/// <summary>
	/// Walls ring x 0 to 4 and z 0 to 4, so the room inside is the 3 by 3 block x 1 to 3, z 1 to 3,
	/// whose bottom row is hot spring. The hot spring cell at (6, 1) lies outside it.
	/// </summary>
	const string Pool = "map 8 6\nthing Wall 0 0\nthing Wall 1 0\nthing Wall 2 0\nthing Wall 3 0\nthing Wall 4 0\nthing Wall 0 1\nthing Wall 0 2\nthing Wall 0 3\nthing Wall 4 1\nthing Wall 4 2\nthing Wall 4 3\n"
		+ "thing Wall 0 4\nthing Wall 1 4\nthing Wall 2 4\nthing Wall 3 4\nthing Wall 4 4\nterrain HotSpring 1 1 3 1\nterrain HotSpring 6 1\n";

	[Fact]
	public void GuestPaysTheFeeAndSwimsOrGetsNoJob()
	{
		// Guest starts with 25 silver and must pay 10, left as a stack of 10 at the marker's cell,
		// keeping 15. Poor, with only 5, gets no job.
		var o = BehindOdyssey(() => Run(Pool + "thing GM_PoolMarker 2 3\npawn Guest 1 3 guest silver 25\npawn Poor 3 3 guest silver 5\ntick 3\nshow"));
		Assert.Contains("Silver (2, 3) x10", o);
		Assert.Matches(@"Guest \(., .\) job GoSwimming \(., 1\) .* silver 15", o);
		Assert.Contains("Poor (3, 3) job none", o);
		Assert.Contains("role GM_PublicPool", o);
		// An ordered GM_PayAndSwim with the marker as first target and the pool cell (2, 1) as
		// second.
		o = Run(Pool + "thing GM_PoolMarker 2 3\npawn Guest 1 3 guest silver 25\njob Guest GM_PayAndSwim 2 3 2 1\ntick 5\nshow");
		Assert.Contains("Guest (2, 1) job GoSwimming (2, 1) hediffs GM_Rejuvenation", o);
	}

	[Fact]
	public void PoolBenchBesideHotSpringRejuvenatesAndHidesApparel()
	{
		// Only the bench at (2, 1) touches the hot spring at (2, 0). The second map has only the
		// far bench, and Ann there must sit with no hediff.
		var o = Run("map 6 6\nterrain HotSpring 2 0\nthing GM_PoolBench 2 1\nthing GM_PoolBench 5 5\npawn Ann 2 4\ntick 1\ndraw Ann\ntick 5\ndraw Ann\nshow\ntick 600\nshow\n"
			+ "map 6 6\nterrain HotSpring 2 0\nthing GM_PoolBench 5 5\npawn Ann 4 5\ntick 10\nshow");
		Assert.Contains("body True head True", o);
		Assert.Contains("body False head False", o);
		Assert.Contains("Ann (2, 1) job GM_SitOnPoolBench GM_PoolBench hediffs GM_Rejuvenation 0.50", o);
		Assert.Contains("GM_Rejuvenation 0.70", o);
		Assert.Contains("Ann (5, 5) job GM_SitOnPoolBench GM_PoolBench hediffs thoughts", o);
	}

	[Fact]
	public void HotSpringInAPoolRoomGivesThePoolMood()
	{
		var o = Run(Pool + "pawn In 2 1\npawn Out 6 1\ntick 1\nshow");
		Assert.Contains("role GM_PrivatePool", o);
		Assert.Matches(@"In \(2, 1\) .* thoughts GM_HotSpringMood ", o);
		Assert.Matches(@"Out \(6, 1\) .* thoughts HotSpring ", o);
	}

	[Fact]
	public void GatherSpotRitualsRefusePoolBenches()
	{
		var o = Run("map 4 4\nthing GM_PoolBench 1 1\nthing PartySpot 3 3\nritual 1 1\nritual 3 3");
		Assert.Contains("AnyGatherSpot False AnyGatherSpotOrAltar False", o);
		Assert.Contains("AnyGatherSpot True AnyGatherSpotOrAltar True", o);
	}

	[Fact]
	public void SwimJoyFromPoolWallsOnlyBehindTheOdysseyCheck()
	{
		// Ann must find no swimming job unless the Odyssey check answers true; with it she swims
		// at (8, 1), past the pool wall at (7, 1).
		const string script = "map 9 3\nterrain WaterShallow 1 1\nterrain GM_PoolWall 7 1\nterrain WaterShallow 8 1\npawn Ann 0 1\ntick 1\nshow";
		Assert.Contains("Ann (0, 1) job none", Run(script));
		Assert.Contains("job GoSwimming (8, 1)", BehindOdyssey(() => Run(script)));
	}

	[Fact]
	public void SwimmingOnHotSpringResetsTheHediffCountdown()
	{
		// After 20 ticks of an ordered swim on the hot spring, the hediff's countdown must still
		// read 5000.
		Run("map 3 3\nterrain HotSpring 2 2\npawn Ann 0 0\njob Ann GoSwimming 2 2\ntick 20");
		var hediff = Program.map.mapPawns[0].health.hediffSet.hediffs.Single();
		Assert.Equal("GM_Rejuvenation", hediff.def.defName);
		Assert.Equal(5000, hediff.TryGetComp<HediffComp_Disappears>().ticksToDisappear);
	}
}
