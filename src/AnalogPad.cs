using OpenTK.Input;

namespace Larper64
{
    /// <summary>
    /// A keyboard key and how far it pushes the stick from centre along its axis.
    /// </summary>
    public struct AnalogPad
    {
        public Key key;

        public sbyte val;
    }
}
