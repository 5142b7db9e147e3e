using System;

namespace Belmeto
{
    /// <summary>
    /// Something looked for (a file, a key) is not where it should be, or is there when it should not.
    /// </summary>
    public class NotFoundException : Exception
    {
        public NotFoundException(string message) : base(message)
        {
        }
    }
}
