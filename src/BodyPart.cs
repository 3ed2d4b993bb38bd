/// <summary>
/// Names the regions of a character's body, one value each.
/// </summary>
public enum BodyPart
{
    Head,
    Torso,
    Arm,
    Leg
}
