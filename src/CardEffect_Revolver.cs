/// <summary>
/// Equips the REVOLVER on the local player through an EquipWeapon RPC to all clients.
/// </summary>
public class CardEffect_Revolver : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.photonView.RPC("EquipWeapon", Photon.Pun.RpcTarget.All, "REVOLVER");
    }
}
