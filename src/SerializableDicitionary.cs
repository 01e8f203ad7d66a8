/*
 * Stores string keys with float values in a list of pairs that Unity can serialize, with lookups
 * done by linear search. A missing key reads as 0, so an absent key and a stored 0 look the same.
 * Add appends without checking for duplicates, while the indexer setter updates the first match or
 * appends.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SerializableDicitionary
{
	[System.Serializable]
    public class Pair
	{
		public string key;
		public float value;
		
		public Pair(){}
		
		public Pair(string key, float value)
		{
			this.key = key;
			this.value = value;
		}
	}
    [SerializeField]
    private List<Pair> pairs = new List<Pair>();

    public float Find(string key)
    {
        foreach (var pair in pairs)
        {
            if (pair.key == key)
            {
                return pair.value;
            }
        }
        return 0; 
    }

    public bool Contains(string key)
	{
		foreach (var pair in pairs)
        {
            if (pair.key == key)
            {
                return true;
            }
        }
        return false;
	}
	
	public void Add(string key, float value)
	{
		pairs.Add(new Pair(key, value));
	}

    public float this[string key]
    {
        get { return Find(key); }
        set 
        { 
            
            if (Contains(key))
            {
                foreach (var pair in pairs)
                {
                    if (pair.key == key)
                    {
                        pair.value = value;
                        break;
                    }
                }
                return;
            }
            Add(key, value);
        }
    }
}
