/*
 * Keeps a process-wide key/value cache: one shared instance over a static Hashtable, with every
 * read, write and removal done under a lock on that table.
 */
using System;
using System.Collections;

namespace BelleRia
{
    public class DataBuffer
    {
        public static readonly DataBuffer Instance = new DataBuffer();
        private static Hashtable ht = new Hashtable();

        private DataBuffer()
        {

        }

        public void SetData(string Key, Object Object)
        {

            lock (ht)
            {
                ht[Key] = Object;
            }
        }

        public Object GetData(string Key)
        {
            lock (ht)
            {
                // A missing key and a key stored with null both return null.
                if (ht.ContainsKey(Key))
                {
                    return ht[Key];
                }
            }

            return null;
        }

        public void Remove(string Key)
        {
            lock (ht)
            {
                ht.Remove(Key);
            }
        }

        public void RemoveAll()
        {
            lock (ht)
            {
                ht.Clear();
            }
        }

        public void RemoveLike(string KeyWord)
        {
            // Keys that contain the substring are gathered under the lock and removed one by one
            // afterwards, because a Hashtable cannot be changed while it is being enumerated.
            ArrayList list = new ArrayList();
            lock (ht)
            {
                foreach (DictionaryEntry de in ht)
                {
                    if (de.Key.ToString().IndexOf(KeyWord) != -1)
                    {
                        list.Add(de.Key.ToString());
                    }
                }
            }
            foreach (string key in list)
            {
                Remove(key);
            }
        }
    }
}
