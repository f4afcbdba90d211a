/*
 * Converts a Transform's local placement into world placement relative to a chosen parent space,
 * and averages mesh renderer centers to find an object's visual center. The Vector3 overload
 * writes the assumed parent values into one hidden, lazily created helper Transform and passes it
 * to the Transform overload, so each such call overwrites that shared helper's position, rotation
 * and scale.
 */
using UnityEngine;

/// <summary>
/// Game Object extension functions
/// </summary>
public class GameObjectUtils
{
    /// <summary>
    /// Shared helper reused by every call of the Vector3 overload; it is created inactive and
    /// recreated if Unity reports it as null.
    /// </summary>
    private static Transform tempTransform;

    /// <summary>
    /// Convert local space object to world space with specified local space
    /// </summary>
    public static void AsLocalToWorld(Transform target, Transform localSpace)
    {
        target.position = localSpace.TransformPoint(target.localPosition);
        // Adds the parent's Euler angles as a world-space rotation on top of the target's current
        // rotation, after the position has already been moved.
        target.Rotate(localSpace.eulerAngles, Space.World);
        // Scale is the target's current world scale times the parent's local scale (not its lossy
        // scale) per axis, e.g. lossy (2,2,2) with local (0.5,1,3) gives (1,2,6).
        target.localScale = new Vector3(target.lossyScale.x * localSpace.localScale.x, target.lossyScale.y * localSpace.localScale.y, target.lossyScale.z * localSpace.localScale.z);
    }
    /// <summary>
    /// Convert local space object to world space with specified local space 
    /// </summary>
    public static void AsLocalToWorld(Transform target, Vector3 assumeParentPosition, Vector3 assumeParentEulerAngles, Vector3 assumeParentScale)
    {
        CreatTempGameObject();

        tempTransform.position = assumeParentPosition;
        tempTransform.eulerAngles = assumeParentEulerAngles;
        tempTransform.localScale = assumeParentScale;
        GameObjectUtils.AsLocalToWorld(target, tempTransform);
    }

    public static void DebugGetLocalSpace(Transform target, Transform localSpace)
    {
        target.position = localSpace.TransformPoint(target.localPosition);
        target.Rotate(localSpace.eulerAngles, Space.World);
        target.localScale = new Vector3(target.lossyScale.x / localSpace.localScale.x, target.lossyScale.y / localSpace.localScale.y, target.lossyScale.z / localSpace.localScale.z);
    }

    private static void CreatTempGameObject()
    {
        if (tempTransform == null)
        {
            GameObject tempGameObject = new GameObject("GameObjectUtils");
            tempTransform = tempGameObject.transform;
            tempTransform.gameObject.SetActive(false);
        }
    }

    public static Vector3 GetCenter(GameObject go)
    {
        var renerers = go.GetComponentsInChildren<Renderer>();
        var v = Vector3.zero;
        var c = 0;
        foreach (var r in renerers)
        {
            var t = r.GetType();
            // Exact type comparison, so only MeshRenderer and SkinnedMeshRenderer count; any other
            // renderer type found in the hierarchy is skipped.
            if (t == typeof(MeshRenderer) || t == typeof(SkinnedMeshRenderer))
            {
                c++;
                v += r.bounds.center;
            }
        }
        // Averages the matched bounds centers, e.g. (0,0,0) and (2,4,0) give (1,2,0); with no
        // matching renderer it returns Vector3.zero instead of dividing by zero.
        return c > 0 ? v / c : Vector3.zero;
    }
}
