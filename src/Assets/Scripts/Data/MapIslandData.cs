/*
 * Holds an island's id, level and gold for the map, and raises LevelChange or GoldChange when a
 * property assignment differs from the stored value. Both Parse overloads write the backing fields
 * directly, so loading or resetting raises no events.
 */
using UnityEngine;
using LitJson;

public class MapIslandData
{
    public event System.Action<int> LevelChange;
    public event System.Action<int> GoldChange;
    int _id;
    int _level;
    int _gold;

    public int id { get { return _id; } }

    public int level
    {
        get
        {
            return _level;
        }
        set
        {
            if (_level == value)
                return;
            // Levels are clamped to 0..buildingMaxLevel (5).
            _level = Mathf.Clamp(value, 0, IslandData.buildingMaxLevel);

            if (LevelChange != null)
                LevelChange(value);
        }
    }

    public int gold
    {
        get
        {
            return _gold;
        }
        set
        {
            if (_gold == value)
                return;
            _gold = value;
            if (GoldChange != null)
                GoldChange(_gold);
        }
    }

    public void Parse(int id, JsonData json)
    {
        _id = id;
        _level = JsonUtils.GetInt(json, "level", 0);
        _gold = JsonUtils.GetInt(json, "gold", 0);
    }

    public void Parse(int id)
    {
        _id = id;
        _level = 0;
        _gold = 0;
    }
}
