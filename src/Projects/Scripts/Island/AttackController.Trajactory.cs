/*
 * Works out a shell's path for this AttackController part: the landing point (a fixed world point
 * when the turtle defends, otherwise the building's bomb point from Island), then the flight time,
 * launch velocity and time to apex under constant downward gravity.
 */
using UnityEngine;

public partial class AttackController
{
    private const float shellGravity = 9.81f;
    private const float minFlyTime = 0.5f;

    // 炮弹从炮口飞向目标的抛物线：goalLocalPosition 为岛上的落点（护盾也放在这里），
    // shellForce 为炮弹的恒定加速度，velocity 为出膛速度，riseTime 为上升到最高点的时间，flyTime 为飞到落点的时间
    void CalculateTrajactory(out Vector3 goalLocalPosition, out Vector3 shellForce, out Vector3 velocity, out float riseTime, out float flyTime)
    {
        Vector3 goalPosition;
        if (isTurtleDefend)
        {
            // 与 TakeAim(true) 相同：乌龟挡在岛前
            goalPosition = new Vector3(17.59f, -0.5f, -17.58f);
            goalLocalPosition = transform.InverseTransformPoint(goalPosition);
        }
        else
        {
            goalLocalPosition = Island.GetBombConfig(currentIslandData.islandId, goalBuildingIndex);
            goalPosition = transform.TransformPoint(goalLocalPosition);
        }

        Vector3 offset = goalPosition - shell.transform.position;
        float distance = new Vector2(offset.x, offset.z).magnitude;
        shellForce = Vector3.down * shellGravity;
        // 45 度出膛：distance - height = g * t * t / 2
        flyTime = Mathf.Max(minFlyTime, Mathf.Sqrt(Mathf.Max(0f, 2f * (distance - offset.y) / shellGravity)));
        // Chosen so that offset = v t + a t² / 2 holds at flyTime.
        velocity = offset / flyTime - shellForce * flyTime * 0.5f;
        // Zero when the shell starts out already moving downward.
        riseTime = Mathf.Max(0f, velocity.y / shellGravity);
    }
}
