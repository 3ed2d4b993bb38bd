/// <summary>
/// Has the local player's Weapon throw an HE_GRENADE through ThrowGrenade.
/// </summary>
public class CardEffect_HEGrenade : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.Weapon.ThrowGrenade("HE_GRENADE");
    }
}
