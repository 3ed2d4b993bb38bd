/*
 * ScriptableObject asset holding the starting rules of a match: cards dealt at start, cards per
 * round, hand limit, initial health and initial weapon, stored in anti-cheat obscured types.
 * Instance loads it from Resources at "Settings/MatchSettings" on first access and caches it.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using Galtevex.FKF.Weapons;

[CreateAssetMenu(menuName = "FKF/Match Settings")]
public class MatchSettings : ScriptableObject
{
    #region Static
    private static MatchSettings m_instance = null;
    #endregion

    #region Properties
    public static MatchSettings Instance
	{
		get
		{
            // If no asset exists at that path, Resources.Load returns null and every access tries
            // the load again.
            if (m_instance == null)
				m_instance = Resources.Load<MatchSettings>("Settings/MatchSettings");

			return m_instance;
		}
	}
    #endregion

    #region Fields
	[Space]
	public ObscuredInt initialCards;
	public ObscuredInt cardsPerRound;
	public ObscuredInt maxCardsInHand;

	[Space]
	public ObscuredFloat initialHealth;

	[Space]
	public ObscuredString initialWeapon;
	#endregion
}
