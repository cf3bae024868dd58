/*
 * Message wrapping a string-keyed dictionary of objects; the property returns the same dictionary
 * given to the constructor.
 */
using System.Collections.Generic;

namespace ZalreRia.ElriNor.Messages
{
    public class ObjectDictionaryMessage
    {
        public ObjectDictionaryMessage(Dictionary<string, object> objects)
        {
            Objects = objects;
        }

        public Dictionary<string, object> Objects { get; }
    }
}
