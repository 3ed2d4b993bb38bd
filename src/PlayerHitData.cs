/*
 * Asset holding damage multipliers per body part set in the inspector. It returns 1 for any value
 * outside the four defined parts.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Player Hit Data")]
public class PlayerHitData : ScriptableObject
{
    [SerializeField] private float m_head;

    [Space(10)]
    [SerializeField] private float m_torso;

    [Space(10)]
    [SerializeField] private float m_arms;
    [SerializeField] private float m_legs;

    public float GetHitMultiplier(BodyPart bodyPart)
	{
		switch (bodyPart)
		{
			case BodyPart.Head : return m_head;
			case BodyPart.Torso : return m_torso;
			case BodyPart.Arm : return m_arms;
			case BodyPart.Leg : return m_legs;
			default : return 1f;
		}
	}
}
