/*
 * Evaluates a compiled region, resolving each free name the region asks for through the dependency
 * environment, and writes every export into the result dictionary under "value <name>". Before a
 * value is stored, matrices are marked immutable, and so are matrices nested in the fields of a
 * symbolic matrix type found by reflection. GetDefs lists the same keys that Invoke writes.
 */
using System;
using System.Collections;
using System.Reflection;
using Mcd;
using Mpl;
using Mcd.Exceptions;
using depman;

namespace Engine {
    public class MplEval : depman.Action
    {

	object lookup(String name, depman.Environment env)
	{
	    // The "doc_" prefix is stripped, so "doc_x" resolves to "value x".
	    if (name.StartsWith("doc_"))
		name = name.Substring(4);

	    name = "value "+name;
	    IDictionary dict = env.Lookup(name);
	    // The result is null when no definition is found.
	    if (dict != null) return dict[name];
	    return null;
	}

	private Mpl.IRegion m_reg;
	private IDictionary m_result;
	private IDictionary m_redefs;

	// Process the exports in the region, putting them in a dictionary.
	private IDictionary process_exports(IRegion.Symbol[] exports, Object[] vals)
	{
	    int ix;
	    Object val;
	    String name;
	    int nsyms = exports.Length;

	    for (ix = 0; ix < nsyms; ++ix) {
		name = "value "+exports[ix].name;
		// Values are indexed by each symbol's ordinal, not by its position in the exports array.
		val = vals[exports[ix].ordinal];
		fix_matrix(val);
		m_result[name] = val;
		// An export named "_result" is also copied under "%result".
		if (name.Equals("value _result")) {
		    m_result["%result"] = val;
		}
	    }
	    return m_result;
	}

	private static Type s_mat;
	private static Type symbolic_matrix_type()
	{
	    // The type is cached after it is first found; if neither name resolves, s_mat stays null
	    // and the search runs again on the next call.
	    if (s_mat == null) {
		s_mat = Reflection.FindType("EfiSymbolicsParser.SMat");
		if (s_mat == null) {
		    s_mat = Reflection.FindType("McdEfi.SMat");
		}
	    }
	    return s_mat;
	}

	// Set the immutable field on any matrix in the result.
	private static void fix_matrix(Object val) {
	    MatVal m = val as MatVal;
	    if (m != null) {
		m.Immutable = true;
		return;
	    }
	    if (val == null)
		return;

	    Type t = val.GetType();
	    // Only values of exactly this type are walked; subtypes and other objects are left
	    // unchanged.
	    if (t != symbolic_matrix_type())
		return;

	    FieldInfo[] fl = t.GetFields();
	    for (int i = 0; i < fl.Length; ++i) {
		// Recursing into each public field makes nested matrices immutable at any depth.
		fix_matrix(fl[i].GetValue(val));
	    }
	}
	/////////////////////////////////////////////////////////////////
	// public interface
	// constructor
	public MplEval(IRegion reg,
		       IDictionary redefs,
		       IDictionary result)
	{
	    m_reg = reg;
	    m_result = result;
	    m_redefs = redefs;
	}

	/////////////////////////////////////////////////////////////////
	// Action interface
	public virtual ActionResult Invoke(depman.Environment env)
	{
	    // The lambda captures env, so every name the region requests is resolved in this
	    // evaluation's environment.
	    Object[] vals = m_reg.Eval(name => lookup(name, env));
	    return new ActionResult(process_exports(m_reg.GetExports(), vals));
	}

	public virtual ICollection GetDefs()
	{
	    int ix;
	    IRegion.Symbol[] exports = m_reg.GetExports();
	    ArrayList result = new ArrayList();
	    for (ix = 0; ix < exports.Length; ++ix) {
		result.Add("value "+exports[ix].name);
	    }
	    return result;
	}
        public virtual bool IsUndefine()
	{
	    return false;
	}

        public virtual void Release()
	{
	}

	public static Object ResetFpu(Object o)
	{
	    // The argument is ignored and the result is always null.
	    Module1.ResetFPU();
	    return null;
	}

    } // MplEval
} // Engine
