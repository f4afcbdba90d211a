/// <summary>
/// Lists the game phases; Program.State prints Global.gameStatus using these names.
/// </summary>
public enum GameStatus
{
	Login,
	Loading,
	Playing,
	Unloaded,
}
