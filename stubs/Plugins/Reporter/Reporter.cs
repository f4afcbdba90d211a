// Stands in for the Unity Logs Viewer's Reporter component: a plain component that shows nothing.
using UnityEngine;

public class Reporter : MonoBehaviour { }
