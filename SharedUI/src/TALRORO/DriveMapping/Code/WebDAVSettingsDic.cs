/*
 * Wraps a string dictionary whose indexer never throws on a missing key. Reading an absent key
 * stores "" under it and returns "", and writing adds the key or replaces its value.
 */
using System.Collections.Generic;

namespace TALRORO.DriveMapping.Code
{
    class WebDAVSettingsDic
    {
        Dictionary<string, string> container = new Dictionary<string, string>();

        public string this[string key]
        {
            get
            {
                string retVal = "";

                if (container.ContainsKey(key))
                {
                    retVal = container[key];
                }
                else
                {
                    // Reads therefore grow the dictionary: after one read the key exists with "".
                    container.Add(key, retVal);
                }

                return retVal;
            }
            set
            {
                if (container.ContainsKey(key))
                {
                    // A null value is stored as it is, so a later read of that key returns null
                    // rather than "".
                    container[key] = value;
                }
                else
                {
                    container.Add(key, value);
                }
            }
        }
    }
}
