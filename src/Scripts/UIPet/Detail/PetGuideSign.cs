//PetGuide 的步骤 (UserPrefs "PetGuide.Step{id}")
public enum PetGuideSign
{
    Carry = 2,
}
