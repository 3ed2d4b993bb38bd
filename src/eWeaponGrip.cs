/// <summary>
/// Whether a weapon is held in one hand or in two.
/// </summary>
public enum eWeaponGrip
{

    OneHand,
    TwoHands
}
