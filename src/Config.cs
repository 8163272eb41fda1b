/*
 * Keeps string settings in memory, read from and written to text files of key=value lines. The
 * typed getters parse the stored text on every call, so an absent key throws KeyNotFoundException
 * and bad text throws a parse exception.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace LFSRestrictions
{
    public class Config
    {
        /// <summary>
        /// Holds one value per key, and keys are compared exactly, so "IP" and "IP " are different
        /// entries because nothing is trimmed.
        /// </summary>
        private Dictionary<string, string> keyValues = new Dictionary<string, string>();

        public Config()
        {
            
        }

        public Config(string path)
        {
            this.Load(path);
        }

        public void Load(string path)
        {
            using (StreamReader sr = new StreamReader(path))
            {
                string line = null;
                while ((line = sr.ReadLine()) != null)
                {
                    try
                    {
                        // Splitting into at most two parts keeps any later '=' in the value, so
                        // "a=b=c" gives key "a" and value "b=c". A line with no '=' makes the
                        // index throw, and a repeated key makes Add throw; the empty catch skips
                        // either line, so the first value read wins.
                        string[] keyValuePairs = line.Split(new char[] { '=' }, 2);
                        keyValues.Add(keyValuePairs[0], keyValuePairs[1]);
                    }
                    catch { }
                }
            }
        }

        public void Save(string path)
        {
            using (StreamWriter sw = new StreamWriter(path))
            {
                foreach (KeyValuePair<string, string> kvp in keyValues)
                {
                    sw.WriteLine("{0}={1}", kvp.Key, kvp.Value);
                }
            }
        }

        /// <summary>
        /// Inserts or replaces an entry, unlike Load, which never overwrites a key that is already
        /// present.
        /// </summary>
        public void Set(string key, string value)
        {
            if (keyValues.ContainsKey(key))
            {
                keyValues[key] = value;
            }
            else
            {
                keyValues.Add(key, value);
            }
        }

        /// <summary>
        /// bool.ToString writes "True" or "False", which Boolean.Parse in GetBool reads back.
        /// </summary>
        public void Set(string key, bool value)
        {
            Set(key, value.ToString());
        }

        public void Set(string key, ushort value)
        {
            Set(key, value.ToString());
        }

        public void Set(string key, int value)
        {
            Set(key, value.ToString());
        }

        public string GetString(string key)
        {
            return keyValues[key];
        }

        public int GetInt32(string key)
        {
            return Int32.Parse(GetString(key));
        }

        public ushort GetUShort(string key)
        {
            return UInt16.Parse(GetString(key));
        }

        public bool GetBool(string key)
        {
            return Boolean.Parse(GetString(key));
        }
    }
}
