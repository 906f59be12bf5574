/// <summary>
/// How a weapon is carried: in one hand, in two hands, or as a heavy weapon.
/// </summary>
public enum WeaponClass
{
	OneHand,
	TwoHand,
	Heavy
}
