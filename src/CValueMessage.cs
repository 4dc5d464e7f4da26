/*
 * Pairs a value with a message that starts empty, not null.
 */
namespace SystemCore
{
    public class CValueMessage<TValue>
    {
        public TValue Value { get; set; }
        public string Message { get; set; } = string.Empty;
    }
}
