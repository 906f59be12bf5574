namespace Assets.Scripts.SlotMachine
{
	/// <summary>
	/// Definitions of the slot machine of weapon specs.
	/// </summary>
	public class SlotMachineDefinition
	{
		/// <summary>
		/// What a spec applies to; rows of the WeaponManager's base damage table are indexed by it.
		/// </summary>
		public enum SpecCategory
		{
			Organic,
			Inorganic
		}
	}
}
