using System;
using System.Collections;
using depman;

namespace Engine {
    /// <summary>
    /// Step that stands for a placeholder: its result holds the value it was made with under
    /// "%result".
    /// </summary>
    public class ConstAction : depman.Action
    {
	private Object m_value;

	public ConstAction(Object value)
	{
	    m_value = value;
	}

	public virtual ActionResult Invoke(depman.Environment env)
	{
	    Hashtable result = new Hashtable();
	    result["%result"] = m_value;
	    return new ActionResult(result);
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

    } // ConstAction
} // Engine
