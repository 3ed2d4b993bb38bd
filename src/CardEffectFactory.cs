/// <summary>
/// Turns a card id into a new effect object. It looks up the Card asset through CardsLoader, then
/// switches on its effect value to build the matching ICardEffect, one case per enum member. Each
/// call returns a fresh instance, so nothing carries over between plays through the returned
/// object. An effect value with no case returns null, so callers must check before calling
/// Activate. An unknown id makes Find return null, and reading card.effect then throws a
/// NullReferenceException.
/// </summary>
public class CardEffectFactory
{
    public static ICardEffect CreateCardEffect(int cardId)
    {
        var card = CardsLoader.Instance.Find(cardId);

        switch (card.effect)
        {
            case eCardEffect.BigHead:
                return new CardEffect_BigHead();
            case eCardEffect.SmallHead:
                return new CardEffect_SmallHead();
            case eCardEffect.HealthDown:
                return new CardEffect_HealthDown();
            case eCardEffect.HealthUp:
                return new CardEffect_HealthUp();
            case eCardEffect.NoJump:
                return new CardEffect_NoJump();
            case eCardEffect.DoubleJump:
                return new CardEffect_DoubleJump();
            case eCardEffect.SpeedDown:
                return new CardEffect_SpeedDown();
            case eCardEffect.SpeedUp:
                return new CardEffect_SpeedUp();
            case eCardEffect.Shotgun:
                return new CardEffect_Shotgun();
            case eCardEffect.Sniper:
                return new CardEffect_Sniper();
            case eCardEffect.AccuracyDown:
                return new CardEffect_AccuracyDown();
            case eCardEffect.AccuracyUp:
                return new CardEffect_AccuracyUp();
            case eCardEffect.DamageDown:
                return new CardEffect_DamageDown();
            case eCardEffect.DamageUp:
                return new CardEffect_DamageUp();
            case eCardEffect.MagazineDown:
                return new CardEffect_MagazineDown();
            case eCardEffect.MagazineUp:
                return new CardEffect_MagazineUp();
            case eCardEffect.ReloadDown:
                return new CardEffect_ReloadDown();
            case eCardEffect.ReloadUp:
                return new CardEffect_ReloadUp();
            case eCardEffect.SilentFootsteps:
                return new CardEffect_SilentFootsteps();
            case eCardEffect.UZI:
                return new CardEffect_UZI();
            case eCardEffect.Revolver:
                return new CardEffect_Revolver();
            case eCardEffect.Medkit:
                return new CardEffect_Medkit();
            case eCardEffect.InvisibleHealth:
                return new CardEffect_InvisibleHealth();
            case eCardEffect.InvisibleHand:
                return new CardEffect_InvisibleHand();
            case eCardEffect.AK47:
                return new CardEffect_AK47();
            case eCardEffect.BulletTime:
                return new CardEffect_BulletTime();
            case eCardEffect.Poison:
                return new CardEffect_Poison();
            case eCardEffect.VampireBullets:
                return new CardEffect_VampireBullets();
            case eCardEffect.CursedBullets:
                return new CardEffect_CursedBullets();
            case eCardEffect.EnergyDrink:
                return new CardEffect_EnergyDrink();
            case eCardEffect.Helmet:
                return new CardEffect_Helmet();
            case eCardEffect.Akimbo:
                return new CardEffect_Akimbo();
            case eCardEffect.Turret:
                return new CardEffect_Turret();
            case eCardEffect.Titan:
                return new CardEffect_Titan();
            case eCardEffect.DiscardWeapon:
                return new CardEffect_DiscardWeapon();
            case eCardEffect.PoisonBullets:
                return new CardEffect_PoisonBullets();
            case eCardEffect.HEGrenade:
                return new CardEffect_HEGrenade();
            case eCardEffect.TinMan:
                return new CardEffect_TinMan();
            default:
                return null;
        }
    }
}
