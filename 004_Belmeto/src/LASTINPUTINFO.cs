/*
 * Sequential struct of two unsigned integers, packed on two-byte boundaries.
 */
using System.Runtime.InteropServices;

namespace Belmeto {
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    internal struct LASTINPUTINFO {
        public uint cbSize;
        public uint dwTime;
    }
}
