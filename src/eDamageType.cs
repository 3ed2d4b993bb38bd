/// <summary>
/// Kinds of damage and healing a hit can apply; NONE is the zero default.
/// </summary>
public enum eDamageType
{
    NONE,
    DEFAULT,
    HEADSHOT,
    ARMOR,
    POISON,
    CURSE,
    RESTORE_DEFAULT,
    RESTORE_VAMPIRE,
}
