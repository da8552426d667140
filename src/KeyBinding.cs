using OpenTK.Input;

namespace Larper64
{
    /// <summary>
    /// A keyboard key and the controller button bit it sets.
    /// </summary>
    public struct KeyBinding
    {
        public Key key;

        public ushort button;
    }
}
