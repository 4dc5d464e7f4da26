/*
 * Names the four color channels of an ARGB value, plus None for no channel.
 */
using System.Xml.Serialization;

namespace SystemCore
{
    public enum TArgbBitOrder
    {
        None,
        Alpha,
        Red,
        Green,
        Blue
    }
}
