/*
 * Builds strings of chosen character codes for one language and writes them to a text file in the
 * Assets folder under the process working directory. Each language method adds single codes
 * through onlyOne and inclusive ranges through fromTO, except Thai, which uses inline loops with
 * exclusive upper bounds. All three methods overwrite the same output file. Start calls only
 * German, so a run writes that set, with characters in the order of the calls.
 */
using UnityEngine;
using System;
using System.IO;

public class LanguageChars : MonoBehaviour {

	// Use this for initialization
	void Start () {
         // Only German runs at start, so Vietnamese and Thai produce output only if this call is
         // changed to one of them.
         German();

	}

    void German()
    {
        // German's set is a single character, so the file ends up holding one character.
        string chars = string.Empty;
        chars += onlyOne(160);

        // WriteAllText replaces any existing file, so each language method discards the previous
        // method's output rather than appending to it.
        File.WriteAllText(Environment.CurrentDirectory + "/Assets/1.txt", chars);
    }
	
    void Vietnamese()
    {
        string chars = string.Empty;
		// fromTO includes both ends, so 161 to 174 adds 14 characters.
		chars += fromTO(161, 174);
		chars += fromTO (176, 180);
		chars += onlyOne (182);
		chars += fromTO (184, 255);
		
		chars += fromTO (262, 263);
		chars += fromTO (268, 269);
		
		chars += fromTO (272, 273);

		chars += fromTO (286, 287);

		chars += fromTO (304, 305);
		
		chars += fromTO (321, 322);
		
		chars += fromTO (338, 339);

		chars += fromTO (350, 353);

		chars += onlyOne (376);
		chars += fromTO (381, 382);
		chars += onlyOne (402);
		chars += fromTO (710, 712);
		chars += onlyOne (713);
		chars += fromTO (728, 733);
		chars += onlyOne (8710);
		chars += onlyOne (8486);
		chars += onlyOne (956);
		chars += onlyOne (960);
		chars += fromTO (8211, 8212);
		chars += fromTO (8216, 8218);
		chars += fromTO (8220, 8222);
		chars += fromTO (8224, 8226);
		chars += onlyOne (8230);
		chars += onlyOne (8240);
		chars += fromTO (8249, 8250);
		chars += onlyOne (8260);
		chars += onlyOne (8355);
		chars += onlyOne (8482);
		chars += onlyOne (8706);
		chars += onlyOne (8719);
		chars += fromTO (8721, 8722);
		chars += onlyOne (8730);
		chars += onlyOne (8734);
		chars += onlyOne (8747);
		chars += fromTO (9567, 9579);
		chars += fromTO (9674, 9675);
		chars += onlyOne (9679);
		chars += onlyOne (9688);
		chars += onlyOne (9689);
		chars += onlyOne (61441);
		chars += onlyOne (61442);
		chars += onlyOne (8363);
		chars += onlyOne (173);
		chars += onlyOne (160);
		chars += onlyOne (183);

		chars += onlyOne (258);
		chars += onlyOne (259);

		chars += onlyOne (296);
		chars += onlyOne (297);

		chars += onlyOne (360);
		chars += onlyOne (361);

		chars += onlyOne (416);
		chars += onlyOne (417);

		chars += onlyOne (431);
		chars += onlyOne (432);
		
		// Inclusive range of 90 characters, since 7929 - 7840 + 1 = 90.
		chars += fromTO (7840, 7929);


        File.WriteAllText(Environment.CurrentDirectory + "/Assets/1.txt", chars);
    }

    void Thai()
    {
        
        // These loops stop before the upper bound: 0xF700 to 0xF710 adds 16 characters, and a
        // bound one above the start, as with 0x2022 to 0x2023, adds exactly one.
        string text = "";

        for (int d = 0xF700; d < 0xF710; d++)
        {
            char currentchar = (char)d;
            text += currentchar.ToString();
        }

        for (int d = 0x2018; d < 0x201A; d++)
        {
            char currentchar = (char)d;
            text += currentchar.ToString();
        }

        for (int d = 0x201C; d < 0x201E; d++)
        {
            char currentchar = (char)d;
            text += currentchar.ToString();
        }

        for (int d = 0x2022; d < 0x2023; d++)
        {
            char currentchar = (char)d;
            text += currentchar.ToString();
        }

        for (int d = 0x2026; d < 0x2027; d++)
        {
            char currentchar = (char)d;
            text += currentchar.ToString();
        }

        for (int d = 0x2013; d < 0x2015; d++)
        {
            char currentchar = (char)d;
            text += currentchar.ToString();
        }

        for (int d = 0xF710; d < 0xF718; d++)
        {
            char currentchar = (char)d;
            text += currentchar.ToString();
        }


        // Adds 0x0E01 through 0x0E5B, which is 91 characters.
        for (int d = 0x0E01; d < 0x0E5c; d++)
        {
            char currentchar = (char)d;
            text += currentchar.ToString();
        }

        for (int d = 0xF718; d < 0xF71B; d++)
        {
            char currentchar = (char)d;
            text += currentchar.ToString();
        }
        for (int d = 0xF881; d < 0xF883; d++)
        {
            char currentchar = (char)d;
            text += currentchar.ToString();
        }
        for (int d = 0xF71D; d < 0xF71E; d++)
        {
            char currentchar = (char)d;
            text += currentchar.ToString();
        }

        for (int d = 0x25CC; d < 0x25CD; d++)
        {
            char currentchar = (char)d;
            text += currentchar.ToString();
        }
        for (int d = 0x2022; d < 0x2023; d++)
        {
            char currentchar = (char)d;
            text += currentchar.ToString();
        }
        for (int d = 0x20AC; d < 0x20AD; d++)
        {
            char currentchar = (char)d;
            text += currentchar.ToString();
        }
        for (int d = 0x2264; d < 0x2266; d++)
        {
            char currentchar = (char)d;
            text += currentchar.ToString();
        } 
        File.WriteAllText(Environment.CurrentDirectory + "/Assets/1.txt", text);
    }

    /// <summary>
    /// The int is cast straight to a 16-bit char, so only values up to 0xFFFF map to a single
    /// UTF-16 unit.
    /// </summary>
    static string onlyOne(int x)
    {

        return ((char)(x)).ToString();

    }

    /// <summary>
    /// Both ends are included, so fromTO(8211, 8212) returns 2 characters. If x is greater than y,
    /// the loop never runs and the result is empty.
    /// </summary>
    static string fromTO(int x, int y)
    {
        string text = string.Empty;
        for (int d = x; d < y + 1; d++)
        {
            char currentchar = (char)d;
            text += currentchar.ToString();
        }

        return text;


    }
}
