/*
 * Holds key/value string pairs set in the inspector and looks them up by a linear scan. The key
 * match uses string.Equals, so it is ordinal and case-sensitive.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NorlaNia
{
    public class Metadata : MonoBehaviour
    {
        [System.Serializable]
        public class StringKVP
        {
            public string key;
            public string value;
        }

        [SerializeField]
        private List<StringKVP> values = new List<StringKVP>(0);


    	/// <summary>
    	/// When keys repeat, the first match wins. A missing key returns null.
    	/// </summary>
    	public string GetValue(string key)
        {
            for(int i = 0; i < values.Count; i++ )
            {
                if(values[i].key.Equals(key))
                {
                    return values[i].value;
                }
            }
            return null;
        }

    	/// <summary>
    	/// Scans for the key the same way GetValue does, but only reports whether it was found.
    	/// </summary>
    	public bool HasKey(string key)
    	{
    		for (int i = 0; i < values.Count; i++)
    		{
    			if (values[i].key.Equals(key))
    			{
    				return true;
    			}
    		}
    		return false;
    	}

    }
}
