/// <summary>
/// 获得奖励时的特效类型，none 和 background 的值是 GainEffectModel 特效数组的下标
/// </summary>
public enum GainEffect
{
	none,
	background,
	money,
	energy,
	wanted,
	heart,
	fish,
	vip,
	summon,
	shell,
	speaker,
	diamond,
}
