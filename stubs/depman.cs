// Stand-in for the dependency manager, which owns, orders and invokes the actions of each
// worksheet region. Only the members the engine calls.
using System;
using System.Collections;

namespace depman {
    public interface Action
    {
	ActionResult Invoke(Environment env);
	ICollection GetDefs();
	bool IsUndefine();
	void Release();
    }

    public interface ActionFactory
    {
	Action NewAction(ICollection defs, Hex.Function get_source);
    }

    public class ActionResult
    {
	private IDictionary m_result;

	public ActionResult(IDictionary result)
	{
	    m_result = result;
	}

	public IDictionary GetResult()
	{
	    return m_result;
	}
    }

    /// <summary>
    /// The results of the actions before the one invoked, oldest first.
    /// </summary>
    public class Environment
    {
	private IDictionary[] m_results;

	public Environment(params IDictionary[] results)
	{
	    m_results = results;
	}

	/// <summary>
	/// The latest result that holds the key name, else null.
	/// </summary>
	public IDictionary Lookup(String name)
	{
	    for (int ix = m_results.Length - 1; ix >= 0; --ix) {
		if (m_results[ix].Contains(name))
		    return m_results[ix];
	    }
	    return null;
	}
    }
} // depman
