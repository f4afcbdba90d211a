/// <summary>
/// The situation a pet is used in: attack or steal.
/// </summary>
public enum PetUseScene
{
    attack,
    steal,
}
