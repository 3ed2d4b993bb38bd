/// <summary>
/// Equips the SHOTGUN on the local player through an EquipWeapon RPC to all clients.
/// </summary>
public class CardEffect_Shotgun : ICardEffect
{
	public void Activate()
	{
        GameManager.Instance.LocalPlayer.photonView.RPC("EquipWeapon", Photon.Pun.RpcTarget.All, "SHOTGUN");
    }
}
