// Stand-in for the shared runtime: runtime options, matrix values, type lookup by name and the
// floating-point reset.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Mcd {
    public class RuntimeOptions
    {
	public String m_unit_system;
	public bool m_strict_comparisons;
	public bool m_strings_indexed_from_origin;
	public bool m_strict_singularity_checking;
    }

    public class MatVal
    {
	public bool Immutable;
    }

    public static class Reflection
    {
	/// <summary>
	/// The type of that full name in the first loaded assembly that has it, else null.
	/// </summary>
	public static Type FindType(String name)
	{
	    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
		Type t = assembly.GetType(name);
		if (t != null)
		    return t;
	    }
	    return null;
	}
    }

    public static class Module1
    {
	[DllImport("libm.so.6")]
	private static extern int fesetenv(IntPtr env);

	/// <summary>
	/// Restores the default floating-point environment (glibc's FE_DFL_ENV is the pointer -1).
	/// </summary>
	public static void ResetFPU()
	{
	    fesetenv(new IntPtr(-1));
	}
    }
} // Mcd

namespace Mcd.Exceptions { }
