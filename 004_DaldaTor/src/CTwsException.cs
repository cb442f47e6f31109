/*
 * Message-only exception that CPathManager throws when a folder is found nowhere.
 */
using System;

namespace DaldaTor
{
    public class CTwsException : Exception
    {
        public CTwsException(string message)
            : base(message)
        {
        }
    }
}
