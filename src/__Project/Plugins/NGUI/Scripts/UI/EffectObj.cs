/*
 * Holds eleven public GameObject slots, Ani0 through Ani10, and has no behavior of its own.
 */
using UnityEngine;
public class EffectObj : MonoBehaviour
{
    public GameObject Ani0;
    public GameObject Ani1;
    public GameObject Ani2;
    public GameObject Ani3;
    public GameObject Ani4;
    public GameObject Ani5;
    public GameObject Ani6;
    public GameObject Ani7;
    public GameObject Ani8;
    public GameObject Ani9;
    public GameObject Ani10;
}
