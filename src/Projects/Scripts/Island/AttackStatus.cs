// 攻击流程的状态（AttackController 通过 "AttackStatus" 事件发出）。None 即空闲的 Inactive
public enum AttackStatus
{
    Inactive,
    None = Inactive,
    Prepare,
    Ready,
    Shooting,
    Flying,
    Shooted,
    Backing,
}
