using System;
using System.Collections.Generic;

namespace Nortaren.Helpers
{
    public static class NavigationServiceExtender
    {

        private static readonly Dictionary<long, Object> _buffer = new Dictionary<long, Object>();

        private static long NextKey = 0;
        // Add an object to temporary buffer
        public static void PutObject(Object obj, long key)
        {
            lock (_buffer) {
                _buffer.Add (key, obj);
            }
        }

        // Add an object to temporary buffer and get key 
        public static long PutObject(Object obj)
        {
            long key;
            lock (_buffer) {
                key = NextKey++;
                _buffer.Add (key, obj);
            }
            return key;
        }

        // Get object from the temporary buffer. Object is removed after get
        public static Object Get(long key)
        {
            Object obj;
            lock (_buffer) {
                if (_buffer.TryGetValue (key, out obj)) {
                    _buffer.Remove (key);
                }
            }
            return obj;
        }

        // Get object from the temporary buffer. Object is removed after get
        public static T Get<T>(long key)
        {
            Object obj;
            lock (_buffer) {
                if (_buffer.TryGetValue (key, out obj)) {
                    _buffer.Remove (key);
                }
            }
            return (T)obj;
        }
        // Get object from the temporary buffer. No object removing operation performed
        public static Object Peek(long key)
        {
            Object obj;
            lock (_buffer) {
                _buffer.TryGetValue (key, out obj);
            }
            return obj;
        }
    }
}
