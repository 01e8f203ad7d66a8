using System.Collections.Generic;
using UnityEngine;

namespace LanbeRa.Umbracide.SerializableVars
{
    [System.Serializable]
    public class Pair<T1, T2>
    {
        public T1 first;
        public T2 second;
    }

    /// <summary>
    /// List-backed map that the engine can serialize. Lookups are linear; a missing key gives the
    /// default value.
    /// </summary>
    [System.Serializable]
    public class SDictionary<TKey, TValue>
    {
        [SerializeField]
        private List<Pair<TKey, TValue>> pairs = new List<Pair<TKey, TValue>>();

        public TValue this[TKey key]
        {
            get
            {
                Pair<TKey, TValue> pair = pairs.Find(x => Equals(x.first, key));
                return pair == null ? default : pair.second;
            }
            set
            {
                Pair<TKey, TValue> pair = pairs.Find(x => Equals(x.first, key));
                if (pair == null)
                {
                    pairs.Add(new Pair<TKey, TValue> { first = key, second = value });
                    return;
                }
                pair.second = value;
            }
        }

        /// <summary>
        /// Replaces every pair with copies of the other's, so later writes don't reach the source.
        /// </summary>
        public void CopyFrom(SDictionary<TKey, TValue> other)
        {
            pairs = other.pairs.ConvertAll(x => new Pair<TKey, TValue> { first = x.first, second = x.second });
        }
    }

    [System.Serializable]
    public class AudioDictionary
    {
        public List<Pair<string, AudioClip>> clips = new List<Pair<string, AudioClip>>();

        /// <summary>
        /// Returns null for a missing name; AudioSource.PlayOneShot then plays nothing.
        /// </summary>
        public AudioClip Find(string name)
        {
            Pair<string, AudioClip> pair = clips.Find(x => x.first == name);
            return pair?.second;
        }
    }
}
