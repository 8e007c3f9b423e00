// Stand-in for the compiled-region runtime: the region that the Hex stand-in compiles, and the
// types the engine hands on.
using System;
using System.Collections;
using System.Globalization;

namespace Mpl {
    public delegate Object Lookup(String name);

    public abstract class IRegion
    {
	public struct Symbol
	{
	    public String name;
	    public String type;
	    public int ordinal;
	}

	public abstract Symbol[] GetExports();

	/// <summary>
	/// The value of each export, indexed by its ordinal.
	/// </summary>
	public abstract Object[] Eval(Lookup lookup);
    }

    /// <summary>
    /// Definitions held in source order as { name, type, expr }.
    /// </summary>
    public class Region : IRegion
    {
	private ArrayList m_defs;

	public Region(ArrayList defs)
	{
	    m_defs = defs;
	}

	/// <summary>
	/// Sorted by name, each with its place in the source as ordinal.
	/// </summary>
	public override Symbol[] GetExports()
	{
	    Symbol[] exports = new Symbol[m_defs.Count];
	    for (int ix = 0; ix < exports.Length; ++ix) {
		String[] def = (String[]) m_defs[ix];
		exports[ix].name = def[0];
		exports[ix].type = def[1];
		exports[ix].ordinal = ix;
	    }
	    Array.Sort(exports, delegate(Symbol a, Symbol b) { return String.CompareOrdinal(a.name, b.name); });
	    return exports;
	}

	/// <summary>
	/// A name reads an earlier definition of this region, else lookup.
	/// </summary>
	public override Object[] Eval(Lookup lookup)
	{
	    Object[] vals = new Object[m_defs.Count];
	    Hashtable earlier = new Hashtable();
	    for (int ix = 0; ix < vals.Length; ++ix) {
		String[] def = (String[]) m_defs[ix];
		String expr = def[2];
		double num;
		if (Double.TryParse(expr, NumberStyles.Float, CultureInfo.InvariantCulture, out num))
		    vals[ix] = num;
		else if (expr.StartsWith("\""))
		    vals[ix] = expr.Trim('"');
		else if (earlier.Contains(expr))
		    vals[ix] = earlier[expr];
		else
		    vals[ix] = lookup(expr);
		earlier[def[0]] = vals[ix];
	    }
	    return vals;
	}
    }

    public class RedefInfo
    {
	public String Name;
	public String OldType;
	public String OldLocation;
	public String NewType;
    }
} // Mpl

namespace Mpl.Run {
    public class AppException : Exception
    {
	public unsafe AppException(String name, Exception cause, int pos, void* hnd)
	    : base(name, cause)
	{
	}
    }
} // Mpl.Run
