/// <summary>
/// Damage target contract: CanBeHit tests a Damage_data, and Do_damage applies it and returns a
/// WhatWasHit.
/// </summary>
public interface IDamageReciever
{
	WhatWasHit Do_damage (Damage_data dmg, bool _deliberate);
	bool CanBeHit (Damage_data dmg);
}
