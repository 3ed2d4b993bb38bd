/// <summary>
/// Identifies each card effect; NONE is value 0, the default of an unset field.
/// </summary>
public enum eCardEffect
{
	NONE,
	BigHead,
	SmallHead,
	HealthDown,
	HealthUp,
	NoJump,
	DoubleJump,
	SpeedDown,
	SpeedUp,
	Shotgun,
	Sniper,
	AccuracyDown,
	AccuracyUp,
	DamageDown,
	DamageUp,
	MagazineDown,
	MagazineUp,
	ReloadDown,
	ReloadUp,
	SilentFootsteps,
	UZI,
	Revolver,
	Medkit,
	InvisibleHealth,
	InvisibleHand,
	AK47,
	BulletTime,
	Poison,
	VampireBullets,
	CursedBullets,
	EnergyDrink,
	Helmet,
	Akimbo,
	Turret,
	Titan,
	DiscardWeapon,
	PoisonBullets,
	HEGrenade,
	TinMan
}

/// <summary>
/// Marks an effect as harmful or helpful, with None as the zero default.
/// </summary>
public enum eCardEffectType
{
	None,
	Bad,
	Good
}

/// <summary>
/// Card rarity tiers, with Common as the zero default.
/// </summary>
public enum eCardTier
{
	Common,
	Rare,
	Epic,
	Legendary
}
