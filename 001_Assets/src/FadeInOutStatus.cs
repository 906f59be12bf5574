/// <summary>
/// Seven fade modes that combine fading in, fading out and waiting for a collision.
/// </summary>
public enum FadeInOutStatus
{
	In,
	Out,
	InOut,
	In_OutAfterCollision,
	InAfterCollision,
	OutAfterCollision,
	InOutAfterCollision
};
