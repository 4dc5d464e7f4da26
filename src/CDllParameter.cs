/*
 * Holds a parameter's type, by-reference flag and value as settable properties.
 */
using System;

namespace SystemCore
{
    public sealed class CDllParameter
    {
        public Type Type { get; set; }
        public bool ByRef { get; set; }
        public object Value { get; set; }
    }
}
