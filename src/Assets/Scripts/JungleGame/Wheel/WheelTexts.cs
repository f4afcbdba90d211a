/*
 * Maps numbers to sprites listed in the inspector: Awake parses each entry's string as a long and
 * stores it in a dictionary. GetSprite returns the exact match, or the sprite with the nearest key
 * plus an error log, or null with an error when the dictionary is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WheelTexts : MonoBehaviour
{
    [Serializable]
    public class SpriteMap
    {
        public string value;
        public Sprite sprite;
    }

    [SerializeField]
    public SpriteMap[] sprites;

    public Dictionary<long, Sprite> dictionary = new Dictionary<long, Sprite>();

    void Awake()
    {
        if (sprites != null)
        {
            foreach (SpriteMap sprite in sprites)
            {
                // A later entry with the same number overwrites an earlier one, and
                // Convert.ToInt64 throws FormatException on non-numeric text.
                dictionary[Convert.ToInt64(sprite.value)] = sprite.sprite;
            }
        }
    }

    public Sprite GetSprite(long value)
    {
        Sprite sprite;
        if (dictionary.TryGetValue(value, out sprite))
            return sprite;

        long nearValue = 0;
        long sub = long.MaxValue;

        foreach (long key in dictionary.Keys)
        {
            long s = Math.Abs(key - value);
            // Strict less-than keeps the first key found in enumeration order when two keys tie.
            if (s < sub)
            {
                sub = s;
                nearValue = key;
            }
        }
        

        // After the loop nearValue is a real key unless the dictionary is empty, in which case it
        // stays 0 and is not found.
        if (dictionary.TryGetValue(nearValue, out sprite))
        {
            Debug.LogError(string.Format("Unsupported value:{0} Use {1} instead.", value, nearValue));
            return sprite;
        }

        Debug.LogError("Dictionary is empty.");
        return null;
    }
}
