/*
 * Message carrying one text string, set once in the constructor.
 */
namespace ZalreRia.ElriNor.Messages
{
    public class SimpleMessage
    {
        public SimpleMessage(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
