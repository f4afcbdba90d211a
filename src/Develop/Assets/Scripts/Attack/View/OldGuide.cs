// 旧的引导步骤值，与 userData.guide 比较：OK 为引导完成，ATTACK 为攻击引导
public class OldGuide
{
	public const int OK = 0;
	public const int ATTACK = GuideStep.Attack;
}
