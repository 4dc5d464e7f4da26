/*
 * Pairs a value with a flag; Valid is false until set.
 */
namespace SystemCore
{
    public class CValidValue<TValue>
    {
        public bool Valid { get; set; }
        public TValue Value { get; set; }
    }
}
