/*
 * Holds string names shared across the network: the RPC method names used to apply buffs, and the
 * buff ids that key each character's active-buff dictionary.
 */
using System;
using UnityEngine;

public class BuffConstants
{
    // RPC methods
    public const string APPLY_BUFF_METHOD = "ApplyBuff";
    /// <summary>
    /// These must match the [PunRPC] method names on Character, since the RPC calls look the method
    /// up by this string.
    /// </summary>
    public const string APPLY_TEMPORAL_BUFF_METHOD = "ApplyTemporalBuff";

    // Buff constants
    public const string ACCURACY = "ACCURACY";
    public const string RELOAD_TIME = "RELOAD_TIME";
    public const string MAX_HEALTH = "MAX_HEALTH";
    public const string MAGAZINE = "MAGAZINE";
    public const string SPEED = "SPEED";
    public const string SPEED_DOWN = "SPEED_DOWN";
    public const string DAMAGE = "DAMAGE";
    public const string HEAD_SIZE = "HEAD_SIZE";
    public const string HEALTH_REGEN = "HEALTH_REGEN";
    public const string EXTRA_HEALTH_REGEN = "EXTRA_HEALTH_REGEN";
    public const string BULLET_REGEN = "BULLET_REGEN";

    // Boolean buff constants
    public const string POISON_BULLETS = "POISON_BULLETS";
    public const string ENERGY_DRINK = "ENERGY_DRINK";
    public const string HELMET = "HELMET";
    public const string TITAN = "TITAN";
    public const string METAL_BODY = "METAL_BODY";
}
