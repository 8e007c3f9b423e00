/*
 * Compiles and evaluates a fixed first region defining a and b, then runs the given source, or a
 * default, through the translate action, the compiler, redefinition detection and evaluation,
 * printing each result. Each later step gets the first region's symbol table or its values as its
 * environment, so the given source can read them; the default's c = doc_b takes b's value, 2.
 * Returns 1 when the given source fails to compile, else 0.
 */
using System;
using System.Collections;
using Engine;
using Mpl;

namespace Example {
    /// <summary>
    /// Runs a region source through the engine's actions in the order a dependency manager would:
    /// a fixed first region, then the given one, which may read and redefine its names.
    /// </summary>
    class Program
    {
	static void Print(String title, IDictionary result)
	{
	    Console.WriteLine(title);
	    ArrayList keys = new ArrayList(result.Keys);
	    keys.Sort();
	    foreach (String key in keys) {
		// A value that is not a list prints as key = value; inside a list only exceptions, with
		// any inner message, and RedefInfo entries print, and other items are skipped.
		IList list = result[key] as IList;
		if (list == null) {
		    Console.WriteLine("  " + key + " = " + result[key]);
		    continue;
		}
		foreach (Object item in list) {
		    Exception ex = item as Exception;
		    RedefInfo redef = item as RedefInfo;
		    if (ex != null)
			Console.WriteLine("  " + key + ": " + ex.Message
					  + (ex.InnerException == null ? "" : " (" + ex.InnerException.Message + ")"));
		    else if (redef != null)
			Console.WriteLine("  " + key + ": " + redef.Name + " was " + redef.OldType + " in "
					  + redef.OldLocation + ", now " + redef.NewType);
		}
	    }
	}

	static unsafe int Main(String[] args)
	{
	    String source = args.Length > 0 ? args[0] : "x :: Real = 4; _result :: Real = x; c :: Real = doc_b";
	    IDictionary first = new MplCompile("a :: Real = 1; b :: Real = 2", "first", null, null, null, null)
		.Invoke(null).GetResult();
	    MplEval first_eval = new MplEval(first["%region"] as IRegion, null, new Hashtable());
	    IDictionary first_values = first_eval.Invoke(new depman.Environment()).GetResult();

	    // The lambda reads the source variable each time it is called rather than copying the text
	    // now.
	    depman.Action translate = MCCore12.Instance().NewAction(first_eval.GetDefs(),
								    new Hex.Function(() => source));
	    Console.WriteLine(translate.ToString());
	    Print("Translated", translate.Invoke(new depman.Environment(first_values)).GetResult());

	    IDictionary compiled = new MplCompile(source, "given", null, null, null, null).Invoke(null).GetResult();
	    if (compiled.Contains("%errors")) {
		Print("Compiled", compiled);
		return 1;
	    }
	    IRegion region = compiled["%region"] as IRegion;
	    // Redefinitions are judged against the first region's symbol table, which holds types and
	    // locations, not values.
	    Print("Redefinitions", new DetectRedefs(region, new Hashtable(), new Hashtable())
		  .Invoke(new depman.Environment(first)).GetResult());
	    Print("Evaluated", new MplEval(region, null, new Hashtable())
		  .Invoke(new depman.Environment(first_values)).GetResult());
	    return 0;
	}
    } // Program
} // Example
