using System;
using System.Collections;
using System.Runtime.InteropServices;
using Mcd;
using Mpl;
using Mpl.Run;
using depman;
using Xunit;

namespace Engine.Tests {
    public class EngineTests
    {
	static unsafe IDictionary Compile(String source)
	{
	    return ((ActionResult) new MplCompile(source, "m", null, null, null, null).Invoke()).GetResult();
	}

	[Fact]
	public void NewActionTranslatesARegionOrHoldsAPlaceholder()
	{
	    String source = "x :: Real = 4; c :: Real = doc_b";
	    ArrayList defs = new ArrayList();
	    depman.Action action = MCCore12.Instance().NewAction(defs, new Hex.Function(() => source));
	    Assert.IsType<ArlTranslate>(action);
	    Assert.Same(defs, action.GetDefs());
	    // c = doc_b reads "value b" from the environment, so c gets 2.0 while x takes its literal.
	    IDictionary values = action.Invoke(new depman.Environment(new Hashtable { { "value b", 2.0 } })).GetResult();
	    Assert.Equal(4.0, values["value x"]);
	    Assert.Equal(2.0, values["value c"]);

	    // Changing the captured variable changes both ToString and what gets compiled; "x = 4" has
	    // no "::", so the compiler's FormatException comes back wrapped in an AppException named
	    // bad_variable.
	    source = "x = 4";
	    Assert.Equal("ArlTranslate: x = 4", action.ToString());
	    Exception error = (Exception) ((IList) action.Invoke(null).GetResult()["%errors"])[0];
	    Assert.IsType<AppException>(error);
	    Assert.Equal("bad_variable", error.Message);
	    Assert.IsType<FormatException>(error.InnerException);

	    // "-PLACEHOLDER" gives a ConstAction whose %result is the function object itself, not its
	    // text; a null function still gives a translator.
	    Hex.Function placeholder = new Hex.Function(() => "-PLACEHOLDER");
	    depman.Action constant = MCCore12.Instance().NewAction(null, placeholder);
	    Assert.IsType<ConstAction>(constant);
	    Assert.Same(placeholder, constant.Invoke(null).GetResult()["%result"]);
	    Assert.Equal("ArlTranslate: ", MCCore12.Instance().NewAction(null, null).ToString());
	}

	[Fact]
	public void GetOptionReadsEachOptionByItsExactName()
	{
	    MCCore12 core = MCCore12.Instance();
	    String[] names = { "strict_comparisons", "strings_indexed_from_origin", "strict_singularity_checking" };
	    // Each pass turns exactly one boolean option on, so every name must read its own field;
	    // names are case-sensitive and unknown ones give null.
	    for (int on = 0; on < names.Length; ++on) {
		RuntimeOptions options = new RuntimeOptions { m_unit_system = "SI", m_strict_comparisons = on == 0,
		    m_strings_indexed_from_origin = on == 1, m_strict_singularity_checking = on == 2 };
		for (int ix = 0; ix < names.Length; ++ix)
		    Assert.Equal(ix == on, core.GetOption(options, names[ix]));
		Assert.Equal("SI", core.GetOption(options, "the_unit_system"));
		Assert.Equal(1.0, core.GetOption(options, "live_regions"));
		Assert.Null(core.GetOption(options, "no_such_option"));
		Assert.Null(core.GetOption(options, "The_Unit_System"));
	    }
	}

	[Fact]
	public void MplCompileGivesTheSymbolTableAndTheRegion()
	{
	    IDictionary result = Compile("b :: Real = 1; a :: String = \"s\"");
	    // Two names give a type and a location key each, plus %region: five in all.
	    Assert.Equal(5, result.Count);
	    Assert.Equal("Real", result["type b"]);
	    Assert.Equal("String", result["type a"]);
	    Assert.Equal("McdRegion", result["location a"]);
	    Assert.Equal("McdRegion", result["location b"]);
	    Assert.Equal(2, ((IRegion) result["%region"]).GetExports().Length);
	    Assert.IsType<FormatException>(((IList) Compile("b = 1")["%errors"])[0]);
	}

	[Fact]
	public void DetectRedefsReportsRedefinedExports()
	{
	    IDictionary old = Compile("a :: Real = 1; sym_s :: Real = 2");
	    Hashtable failed = new Hashtable { { "type k", "Failed" }, { "%errors", new ArrayList() } };
	    Hashtable carried = new Hashtable { { "k", new RedefInfo { OldType = "Int", OldLocation = "elsewhere" } } };
	    IRegion region = (IRegion) Compile("a :: String = \"x\"; sym_s :: String = \"y\"; k :: Real = 3")["%region"];
	    Hashtable result = new Hashtable();
	    // Exports go in name order, so a precedes k. a changed from Real to String in old; k takes
	    // its old type and location from the carried table, not from the later failed result;
	    // sym_s changed type too but is not reported.
	    new DetectRedefs(region, carried, result).Invoke(new depman.Environment(old, failed));
	    IList redefs = (IList) result["%redefs"];
	    Assert.Equal(2, redefs.Count);
	    RedefInfo a = (RedefInfo) redefs[0], k = (RedefInfo) redefs[1];
	    Assert.Equal(new String[] { "a", "Real", "McdRegion", "String" },
			 new String[] { a.Name, a.OldType, a.OldLocation, a.NewType });
	    Assert.Equal(new String[] { "k", "Int", "elsewhere", "Real" },
			 new String[] { k.Name, k.OldType, k.OldLocation, k.NewType });

	    // The same table still held %redefs from the first call, so a run that finds nothing
	    // removes the key.
	    new DetectRedefs(region, new Hashtable(), result).Invoke(new depman.Environment());
	    Assert.False(result.Contains("%redefs"));
	}

	[Fact]
	public void MplEvalPublishesEachValueByItsOrdinal()
	{
	    IRegion region = (IRegion) Compile("z :: Real = 1; _result :: String = \"r\"; m :: Matrix = doc_mat; n :: Real = none")["%region"];
	    MplEval eval = new MplEval(region, null, new Hashtable());
	    // Keys are "value " plus each name in ordinal order, where '_' sorts before lowercase
	    // letters.
	    Assert.Equal(new ArrayList { "value _result", "value m", "value n", "value z" }, eval.GetDefs());
	    MatVal mat = new MatVal();
	    IDictionary result = eval.Invoke(new depman.Environment(new Hashtable { { "value mat", mat } })).GetResult();
	    Assert.Equal(1.0, result["value z"]);
	    Assert.Equal("r", result["value _result"]);
	    Assert.Equal("r", result["%result"]);
	    // doc_mat hands over the same MatVal found under "value mat" and marks it immutable;
	    // "none" finds nothing, yet n is still published, as null.
	    Assert.Same(mat, result["value m"]);
	    Assert.True(mat.Immutable);
	    Assert.True(result.Contains("value n"));
	    Assert.Null(result["value n"]);
	}

	[DllImport("libm.so.6")]
	static extern int fesetround(int mode);
	[DllImport("libm.so.6")]
	static extern int fegetround();

	[Fact]
	public void ResetFpuRestoresRoundingToNearest()
	{
	    // These are glibc's FE_UPWARD for each architecture; fegetround's 0 is FE_TONEAREST on
	    // both.
	    int upward = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? 0x400000 : 0x800;
	    Assert.Equal(0, fesetround(upward));
	    Assert.Null(MplEval.ResetFpu(null));
	    Assert.Equal(0, fegetround());
	}

	[Fact]
	public unsafe void DisposeFreesTheModuleEnvironment()
	{
	    CoreFactory factory = new CoreFactory();
	    // The module environment exists from construction until Dispose, after which the getter
	    // returns null.
	    Assert.True(factory.GetModuleEnv() != null);
	    factory.Dispose();
	    Assert.True(factory.GetModuleEnv() == null);
	}
    } // EngineTests
} // Engine.Tests
