using Microsoft.VisualC;

namespace Engine {
    //==========================================================================
    // DepData is the item in the dependency list that is attached to an action.
    // This contains the pointer to the definition that went to an action 
    // as well as the "optional" bit.
   
    internal class DepData {
	public unsafe void *tag;
	public bool optional;
	/// <summary>
	/// tag is stored as given; this object does not own or free it.
	/// </summary>
	public unsafe DepData(void *_tag, bool _optional) {
	    this.tag = _tag;
	    this.optional = _optional;
	}
    }
} // namespace Engine
