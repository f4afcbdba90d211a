/// <summary>
/// A pet's state: carried, resting, or not owned.
/// </summary>
public enum PetStatus
{
    carry,
    rest,
    notOwn,
}
