/*
 * Groups a string builder, an unsigned argument value and a raw handle.
 */
using System.Text;

namespace Engine {
    internal struct OutputState
    {
	private StringBuilder m_out;
	private uint m_arg;
	private unsafe void* m_hnd;
    } // OutputState
} // Engine
