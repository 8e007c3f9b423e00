using System;
using System.Reflection.Emit;
using System.Collections;
using System.Collections.Specialized;
using Hex;
using Mcd;
using Mpl.Run;
using Mpl;
using depman;

namespace Engine {
    /// <summary>
    /// Step that translates one worksheet region; the definitions it consumes are held in m_defs
    /// and returned unchanged by GetDefs.
    /// </summary>
    public class ArlTranslate : depman.Action
    {
	private Function m_get_source;
	private unsafe Interpreter* m_translator;
	private ModuleBuilder m_builder;
	private unsafe ModuleEnv* m_moduleenv;
	private ICollection m_defs;

	/// <summary>
	/// Wraps the first error of err as a "bad_variable" AppException tied to hnd; err must hold a
	/// non-empty "%errors" list, else the index or key lookup fails.
	/// </summary>
	private static unsafe IDictionary chain_error(IDictionary err, void* hnd)
	{
	    IList errors = err["%errors"] as IList;
	    AppException chained = new AppException("bad_variable", errors[0] as Exception, 0, hnd);
	    ListDictionary result = new ListDictionary();
	    ArrayList list = new ArrayList(1);
	    list.Add(chained);
	    result.Add("%errors", list);
	    return result;
	}

	public unsafe ArlTranslate(Interpreter* translator, ModuleBuilder builder,
				   ModuleEnv* modenv, ICollection defs, Function get_source)
	{
            m_get_source = get_source;
            m_translator = translator;
	    m_builder = builder;
	    m_moduleenv = modenv;
            m_defs = defs;
	}

	/// <summary>
	/// Compiles the current source and evaluates the region in env; a compile error comes back
	/// as a "bad_variable" error.
	/// </summary>
	public unsafe virtual ActionResult Invoke(depman.Environment env)
	{
	    Object compiled = Interpreter.Compile(m_translator, m_get_source.Invoke0() as String, m_builder);
	    IDictionary err = compiled as IDictionary;
	    if (err != null)
		return new ActionResult(chain_error(err, m_moduleenv));
	    return new MplEval(compiled as IRegion, null, new Hashtable()).Invoke(env);
	}

        public virtual ICollection GetDefs()
	{
	    return m_defs;
	}

        public virtual bool IsUndefine()
	{
	    return false;
	}

        public virtual void Release()
	{
	}

        /// <summary>
        /// Calls the source function each time, so the text can change between calls; a step with
        /// no function shows no text.
        /// </summary>
        public override String ToString()
	{
	    return "ArlTranslate: "+(m_get_source == null ? null : m_get_source.Invoke0());
	}

    } // ArlTranslate
} // Engine
