// Stand-in for the native interpreter that runs the region translator and compiler. The real
// one is a whole language engine; this one reads only definitions "name :: type = expr"
// separated by ";", where expr is a number, a double-quoted string or a name.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection.Emit;

namespace Hex {
    public struct Names { }
    public struct Environment { }
    public struct ModuleEnv { }

    public struct Interpreter
    {
	/// <summary>
	/// Gives an Mpl.Region, or a dictionary whose "%errors" names the first piece that is not a
	/// definition. Keeps no state, so self and builder may be null.
	/// </summary>
	public static unsafe Object Compile(Interpreter* self, String source, ModuleBuilder builder)
	{
	    ArrayList defs = new ArrayList();
	    foreach (String piece in source.Split(';')) {
		String def = piece.Trim();
		if (def.Length == 0) continue;
		int eq = def.IndexOf('=');
		int colons = eq < 0 ? -1 : def.IndexOf("::", 0, eq, StringComparison.Ordinal);
		if (colons < 0) {
		    ArrayList errors = new ArrayList(1);
		    errors.Add(new FormatException("not a definition: " + def));
		    ListDictionary result = new ListDictionary();
		    result.Add("%errors", errors);
		    return result;
		}
		defs.Add(new String[] { def.Substring(0, colons).Trim(),
					def.Substring(colons + 2, eq - colons - 2).Trim(),
					def.Substring(eq + 1).Trim() });
	    }
	    return new Mpl.Region(defs);
	}
    }

    public class Function
    {
	private Func<Object> m_body;

	public Function(Func<Object> body)
	{
	    m_body = body;
	}

	public Object Invoke0()
	{
	    return m_body();
	}

	/// <summary>
	/// True for a String equal to what the body gives now, else reference equality.
	/// </summary>
	public override bool Equals(Object o)
	{
	    if (o is String)
		return o.Equals(Invoke0());
	    return ReferenceEquals(this, o);
	}

	public override int GetHashCode()
	{
	    return base.GetHashCode();
	}
    }
} // Hex
