/// <summary>
/// Kinds of content shared through Tencent: Attack, Steel, Lottery, BOSS, Puzzle.
/// </summary>
public enum TencentShareType
{
	Attack,
	Steel,
	Lottery,
	BOSS,
	Puzzle,
}
