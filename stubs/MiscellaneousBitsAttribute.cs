// Stand-in for .NET Framework's Microsoft.VisualC.MiscellaneousBitsAttribute, which three of
// Canlib's structs carry. .NET 10 has no Microsoft.VisualC assembly; the bits mean nothing here.
using System;

namespace Microsoft.VisualC
{
    [AttributeUsage(AttributeTargets.Struct)]
    internal sealed class MiscellaneousBitsAttribute : Attribute
    {
        public MiscellaneousBitsAttribute(Int32 miscellaneousBits)
        {
        }
    }
}
