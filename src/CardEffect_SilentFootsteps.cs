/// <summary>
/// Sends the SilenceFootsteps RPC on the local player to all clients.
/// </summary>
public class CardEffect_SilentFootsteps : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.photonView.RPC("SilenceFootsteps", Photon.Pun.RpcTarget.All);
    }
}
