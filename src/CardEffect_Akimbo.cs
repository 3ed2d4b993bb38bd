/// <summary>
/// Sends the EnableAkimbo RPC on the local player to all clients.
/// </summary>
public class CardEffect_Akimbo : ICardEffect
{
    public CardEffect_TinMan metalBody;

    public void Activate()
    {
       GameManager.Instance.LocalPlayer.photonView.RPC("EnableAkimbo", Photon.Pun.RpcTarget.All);
    }
}
