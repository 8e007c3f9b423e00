/*
 * CoreFactory owns unmanaged blocks for a module environment and a translator interpreter, plus
 * one run-only dynamic module, and hands these to every ArlTranslate action it creates. MCCore12
 * is a process-wide singleton that wraps one factory and answers named runtime-option queries. The
 * unmanaged blocks are freed by Dispose or by the finalizer.
 */
using System;
using System.Reflection.Emit;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.VisualC;
using Hex;
using depman;

namespace Engine {
    public partial class CoreFactory : ActionFactory, IDisposable
    {
	private unsafe Hex.Names *m_names;
	private ModuleBuilder m_builder;
	private unsafe ModuleEnv *m_moduleenv;
	private unsafe Interpreter *m_translator;
	private unsafe Interpreter *m_compiler;

	public unsafe CoreFactory()
	{
	    // Memory from AllocHGlobal is not zeroed, so these structures start out uninitialized.
	    m_moduleenv = (ModuleEnv*) Marshal.AllocHGlobal(sizeof(ModuleEnv));
	    m_translator = (Interpreter*) Marshal.AllocHGlobal(sizeof(Interpreter));
	    // Every action compiles into this one module, so all regions end up in a single dynamic
	    // assembly that can run but cannot be saved.
	    m_builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("EngineRegions"),
		AssemblyBuilderAccess.Run).DefineDynamicModule("EngineRegions");
	}

	~CoreFactory()
	{
	    Destroy();
	}

	/// <summary>
	/// Frees what the constructor allocated; a second call does no harm.
	/// </summary>
	private unsafe void Cleanup()
	{
	    Marshal.FreeHGlobal((IntPtr) m_moduleenv);
	    m_moduleenv = null;
	    Marshal.FreeHGlobal((IntPtr) m_translator);
	    m_translator = null;
	}

	private void Destroy()
	{
	    Cleanup();
	}

	public unsafe virtual depman.Action NewAction(ICollection defs, Function get_source)
	{
	    if (get_source != null && get_source.Equals("-PLACEHOLDER")) {
		return new ConstAction(get_source);
	    } else {
		// Each returned action holds the factory's pointers, so it must not be invoked after the
		// factory is disposed.
		return new ArlTranslate(m_translator, m_builder,
					m_moduleenv, defs, get_source);
	    }
	}

	public unsafe ModuleEnv *GetModuleEnv() 
	{
	    return m_moduleenv; 
	}

	protected virtual void Dispose(bool disposing) 
	{
	    Cleanup();
	}

	public void Dispose() 
	{
	    this.Dispose(true); 
	    // Suppressing finalization stops the finalizer from running Cleanup a second time after
	    // Dispose.
	    GC.SuppressFinalize(this); 
	}

    } // CoreFactory

    public class MCCore12
    {
	private CoreFactory m_factory = new CoreFactory();

	private MCCore12()
	{
	}

	public static MCCore12 Instance()
	{
	    return s_instance;
	}

	public depman.Action NewAction(ICollection defs, Function get_source)
	{
	    return m_factory.NewAction(defs, get_source);
	}

	public Object GetOption(Mcd.RuntimeOptions options, String option)
	{
	    // Option names match exactly; "live_regions" always reports 1.0, and an unknown name gives
	    // null.
	    if (option.Equals("the_unit_system"))
		return options.m_unit_system;
	    if (option.Equals("live_regions"))
		return 1.0;
	    if (option.Equals("strict_comparisons"))
		return options.m_strict_comparisons;
	    if (option.Equals("strings_indexed_from_origin"))
		return options.m_strings_indexed_from_origin;
	    if (option.Equals("strict_singularity_checking"))
		return options.m_strict_singularity_checking;
	    return null;
	}

	/// <summary>
	/// The static initializer creates the only instance, and the private constructor prevents any
	/// others.
	/// </summary>
	private static MCCore12 s_instance = new MCCore12();

    } // MCCore12
}
