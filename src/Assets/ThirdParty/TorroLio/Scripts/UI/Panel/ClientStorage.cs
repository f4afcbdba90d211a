/*
 * Reads key/value settings from client.cfg under Env.dataPath once, when constructed, into a
 * dictionary. If the file is absent the dictionary stays empty, and Get returns null for any
 * absent key.
 */
using System.Collections.Generic;
using System.IO;

public class ClientStorage
{
    Dictionary<string, string> dictionary;
    string ConfigFile = "client.cfg";

    public ClientStorage()
    {
        dictionary = new Dictionary<string, string>();

        if (File.Exists(Env.dataPath + ConfigFile))
        {
            TextParser.Parse(File.ReadAllText(Env.dataPath + ConfigFile), ref dictionary, false);
        }
    }

    public string Get(string key)
    {
        return dictionary.ContainsKey(key) ? dictionary[key] : null;
    }

    public bool Set()
    {
        return true;
    }
}
