/// <summary>
/// Multiplies the local player's ACCURACY by 0.75 through ApplyBuff on all clients.
/// </summary>
public class CardEffect_AccuracyUp : ICardEffect
{
    public void Activate()
    {
        GameManager.Instance.LocalPlayer.photonView.RPC("ApplyBuff", Photon.Pun.RpcTarget.All, "ACCURACY", 3f / 4f, (int)Buff.eType.Multiplier);
    }
}
