/*
 * Finds exported symbols of a compiled region that already had a definition, either in the
 * dependency environment or in an earlier redefinition table, and records them under "%redefs" in
 * a shared result dictionary. Invoke runs the scan, then stores the list or removes any old entry,
 * and returns that same dictionary.
 */
using System;
using System.Collections;
using Mcd;
using Mpl;
using depman;

namespace Engine {
    public class DetectRedefs : depman.Action {
	private IRegion m_region;
	private IDictionary m_redefs, m_result;

	private ICollection _DetectRedefs(depman.Environment env)
	{
	    ArrayList redef_list = null;
	    IRegion.Symbol[] exports = m_region.GetExports();
	    int nsyms = exports.Length;
	    int ix;
	    for (ix = 0; ix != nsyms; ++ix) {
		String name = exports[ix].name;
		// Exports whose names start with "sym_" are skipped and never reported.
		if (name.StartsWith("sym_")) continue;
		RedefInfo redef = null;
		String symname = "type "+name;
		IDictionary dict = env.Lookup(symname);
		// A lookup holding "%errors" counts as no prior definition, so the code falls through to
		// the old redefinition table.
		if (dict != null && !dict.Contains("%errors")) {
		    String loc_symname = "location "+name;
		    redef = new RedefInfo();
		    redef.Name = name;
		    redef.OldType = dict[symname] as String;
		    redef.OldLocation = dict[loc_symname] as String;
		    redef.NewType = exports[ix].type;
		} else if (m_redefs.Contains(name)) {
		    // This keeps the first recorded old type and location across repeated redefinitions
		    // and updates only the new type.
		    RedefInfo old = m_redefs[name] as RedefInfo;
		    redef = new RedefInfo();
		    redef.Name = name;
		    redef.OldType = old.OldType;
		    redef.OldLocation = old.OldLocation;
		    redef.NewType = exports[ix].type;
		}			
		if (redef != null) {
		    if (redef_list == null)
			redef_list = new ArrayList();
		    redef_list.Add(redef);
		}
	    }

	    // The result is null, not an empty list, when nothing is redefined.
	    return redef_list;
	}

	public DetectRedefs(IRegion region, IDictionary old_redefs,
			    IDictionary result)
	{
	    m_region = region;
	    m_redefs = old_redefs;
	    m_result = result;
	}

	public virtual ActionResult Invoke(depman.Environment env)
	{
	    ICollection redefs = _DetectRedefs(env);
	    if (redefs != null) {
		m_result["%redefs"] = redefs;
	    } else {
		// Removing the key clears a "%redefs" list left by an earlier run on the same dictionary.
		m_result.Remove("%redefs");
	    }
	    return new ActionResult(m_result);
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

    } // DetectRedefs class
} // Engine
