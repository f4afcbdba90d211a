/*
 * Per-group road settings; RoadsRoot.BuidRoad reads RoadsProperty entries relative to
 * StartIslandNO.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoadsRootChildren : MonoBehaviour {

    public GameObject[] Roads;
    public int StartIslandNO;
    [SerializeField]
    public List<Vector3> RoadsProperty;
}
