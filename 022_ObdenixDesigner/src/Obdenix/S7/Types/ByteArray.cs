/*
 * Collects bytes from single values, arrays or other ByteArray instances into a growing list and
 * returns them as one array.
 */
using System.Collections.Generic;

namespace Obdenix.S7.Types
{
   public class ByteArray
    {
        private List<byte> _list = new List<byte>();

        public void Clear()
        {
            // Clear replaces the list instead of emptying it, so capacity set by the constructor
            // is lost.
            _list = new List<byte>();
        }

        public ByteArray()
        {
            _list = new List<byte>();
        }

        public ByteArray(int size)
        {
            _list=new List<byte>(size);
        }

        public void Add(byte item)
        {
            _list.Add(item);
        }

        public void Add(byte[] items)
        {
            _list.AddRange(items);
        }

        public void Add(ByteArray byteArray)
        {
            _list.AddRange(byteArray.Array);
        }

        /// <summary>
        /// Each read copies the list, so changes to the returned array do not reach the collection.
        /// </summary>
        public byte[] Array => _list.ToArray();
    }
}
