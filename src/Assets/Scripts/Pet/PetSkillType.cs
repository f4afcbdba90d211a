/// <summary>
/// Two kinds of pet skill: passive and initiative.
/// </summary>
public enum PetSkillType
{
    passive,
    initiative,
}
