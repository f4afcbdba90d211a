/*
 * Per-island placement data stored as a ScriptableObject named Config in each island bundle, with
 * one treasure point and five-slot arrays of offsets indexed by building slot.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

[Serializable]
public class SerializableTransform
{
    public Vector3 position;
    public Vector3 eulerAngles;
    public Vector3 scale;
}

public class IslandConfig : ScriptableObject
{

    public static Vector3 FlaseValue = new Vector3(int.MinValue, int.MinValue, int.MinValue);
    public Vector3 treasure;
    [SerializeField]
    public SerializableTransform[] destory = new SerializableTransform[5];
    public Vector3[] damage = new Vector3[5];
    public Vector3[] bomb = new Vector3[5];
    public Vector3[] build = new Vector3[5];
    public Vector3[] attackSelect = new Vector3[5];
}
