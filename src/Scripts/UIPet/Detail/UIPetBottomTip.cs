/*
 * Shows a randomly weighted tip each time the text is enabled. Awake parses localized entries of
 * the form "text|weight" into a dictionary and sums the weights.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class UIPetBottomTip : MonoBehaviour
{
    int count;
    Dictionary<string, int> tips;

    void Awake()
    {
        tips = new Dictionary<string, int>();
        foreach (string str in Language.GetArray("UI.Pet.RecoverSlow"))
        {
            string[] ss = str.Split('|');
            // Dictionary.Add throws if two entries share the same text.
            tips.Add(ss[0], System.Convert.ToInt32(ss[1]));
            count += System.Convert.ToInt32(ss[1]);
        }
    }

    void OnEnable()
    {
        // Picks r in [0, count) and subtracts weights until r goes negative. With weights A 1 and
        // B 3, r = 2 gives 1 after A and -2 after B, so B is shown. With no entries, the text is
        // left unchanged.
        int r = Random.Range(0, count);
        foreach (string str in tips.Keys)
        {
            r -= tips[str];
            if (r < 0)
            {
                GetComponent<Text>().text = str;
                return;
            }
        }
    }
}
