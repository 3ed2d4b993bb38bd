/// <summary>
/// Outcome of a shot, passed to weapon listeners for trails and shot feedback.
/// </summary>
public enum eImpactState
{
	MISS,
	HIT,
	RIVAL_HIT,
	HEADSHOT
}
