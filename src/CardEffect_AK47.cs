/// <summary>
/// Equips the AK47 on the local player through an EquipWeapon RPC to all clients.
/// </summary>
public class CardEffect_AK47 : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.photonView.RPC("EquipWeapon", Photon.Pun.RpcTarget.All, "AK47");
    }
}
