/*
 * Compiles a fixed source string with the compiler interpreter into the shared module builder. On
 * success it builds a table holding each export's type and location, with the region itself under
 * "%region". Any other compile result is passed through as the action result.
 */
using System;
using System.Reflection.Emit;
using System.Collections;
using Hex;
using Mcd;
using Mpl;
using depman;

namespace Engine {
    public partial class MplCompile : depman.Action
    {
	private String m_source;
	private String m_module_name;
	private IDictionary m_redefs;
	private unsafe Hex.Environment* m_modenv;
	private unsafe Interpreter* m_compiler;
	private ModuleBuilder m_builder;

	private static Hashtable PrepareDict(IRegion reg)
	{
	    Hashtable exp_dict;
	    IRegion.Symbol[] exports = reg.GetExports();
	    int nsyms = exports.Length;
	    int ix;

	    // Each symbol adds two keys, so 4 exports give 8 entries, plus "%region", in a table sized
	    // for 12.
	    exp_dict = new Hashtable(nsyms * 3);
	    for (ix = 0; ix != nsyms; ++ix) {
		exp_dict["type "+exports[ix].name] = exports[ix].type;
		// Every export gets the same fixed location string "McdRegion".
		exp_dict["location "+exports[ix].name] = "McdRegion";
	    }
	    return exp_dict;
	}

	public unsafe MplCompile(String source, String module_name, IDictionary redefs,
				 Interpreter* compiler, Hex.Environment* modenv,
				 ModuleBuilder builder)
	{
	    m_source = source;
	    m_module_name = module_name;
	    m_redefs = redefs;
	    m_modenv = modenv;
	    m_compiler = compiler;
	    m_builder = builder;
	}

	/// <summary>
	/// Gives the compiler's error dictionary, or the exported symbol table with the region under
	/// "%region".
	/// </summary>
	public unsafe virtual ActionResult Invoke(depman.Environment env)
	{
	    Object compiled = Interpreter.Compile(m_compiler, m_source, m_builder);
	    IRegion region = compiled as IRegion;
	    // A non-region result counts as an error; if it is not a dictionary, the action result
	    // carries null.
	    if (region == null)
		return new ActionResult(compiled as IDictionary);
	    Hashtable result = PrepareDict(region);
	    result["%region"] = region;
	    return new ActionResult(result);
	}

	public Object Invoke()
	{
	    // Passes a null environment, which the Invoke overload never reads.
	    return Invoke(null);
	}
        public virtual ICollection GetDefs()
	{
	    return null;
	}

        public virtual bool IsUndefine()
	{
	    return false;
	}

        public virtual void Release()
	{
	}

    } //MplCompile
} // Engine
