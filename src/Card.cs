/*
 * One card as a ScriptableObject asset: id, the effect that CardEffectFactory maps to an
 * ICardEffect, images, tier and level data. The id must be unique, because CardsLoader adds every
 * asset by id and a duplicate throws. The text properties build keys from m_localizationKey, so
 * key X gives CA_X_NAME, and pass them with "CARDS" to Language.Get.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "GunGodz/Card")]
public class Card : ScriptableObject
{
    public int id;

    [SerializeField]
    public string m_localizationKey;

    [Space]
    public eCardEffect effect;
    [Space]
    public Sprite cardImage;
    public Sprite iconImage;
    [Space]
    public bool isWeapon = false;
    [Space]
    public eCardEffectType ownerEffectType;
    public eCardEffectType rivalEffectType;
    [Space]
    public eCardTier tier;
    public int minLevel;
    [Space]
    public float effectDuration;

    public string Name { get { return Language.Get("CA_" + m_localizationKey + "_NAME", "CARDS"); } }
    public string Description { get { return Language.Get("CA_" + m_localizationKey + "_DESC", "CARDS"); } }
    public string OwnerEffect { get { return Language.Get("CA_" + m_localizationKey + "_OWN_EFFECT", "CARDS"); } }
    public string RivalEffect { get { return Language.Get("CA_" + m_localizationKey + "_RIVAL_EFFECT", "CARDS"); } }
}
