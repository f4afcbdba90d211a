/*
 * Caches GameAssetRequest objects by path, so repeated loads share one request and its reference
 * count, and evicts released requests from a persistent host object. Every 199 frames, except
 * while loading, Update counts the requests whose unloadTime is set and, when there are more than
 * 3, destroys the one released earliest; each pass removes at most one.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameAssets : MonoBehaviour
{
    private const int maxAssetCount = 3;

    private static GameAssets instance;

    private static Dictionary<string, GameAssetRequest> requests = new Dictionary<string, GameAssetRequest>();

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        if (Time.frameCount % 199 != 0 || Global.gameStatus == GameStatus.Loading)
        {
            return;
        }

        int count = 0;
        float minValue = float.MaxValue;
        string key = null;
        foreach (var kvp in requests)
        {
            if (kvp.Value.unloadTime <= 0f)
            {
                continue;
            }

            count++;
            if (kvp.Value.unloadTime < minValue)
            {
                minValue = kvp.Value.unloadTime;
                key = kvp.Key;
            }
        }

        if (count > maxAssetCount)
        {
            requests[key].Destroy();
            requests.Remove(key);
        }
    }

    public static GameAssetRequest LoadAsync<T>(string path) where T : Object
    {
        // The host is created on first use so that Update runs; Awake does not set instance, so it
        // is assigned here.
        if (instance == null)
        {
            GameObject gameObject = new GameObject("GameAssets");
            DontDestroyOnLoad(gameObject);

            instance = gameObject.AddComponent<GameAssets>();
        }

        GameAssetRequest request;

        if (!requests.TryGetValue(path, out request))
        {
            request = new GameAssetRequest(path, typeof(T));
            requests.Add(path, request);
        }
        else
        {
            request.Reload();
        }

        return request;
    }
}
