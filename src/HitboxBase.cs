/*
 * Declares body parts, damage-type codes and the damage contract that every hittable collider
 * implements.
 */
using UnityEngine;

public abstract class HitboxBase : MonoBehaviour
{
    public abstract bool IsHead { get; }
    public abstract float TakeDamage(float baseDamage, string playerNickname);
    public abstract void ApplyPoisonEffect(float poisonDamage);
}
