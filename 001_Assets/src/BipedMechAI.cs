/// <summary>
/// The two-legged mech: moves with the biped locomotion, which turns it straight toward where it
/// steers except while a turn animation plays. Being stuck is checked for it on every move, and it
/// aims at the last seen spot of its target while it chases.
/// </summary>
public class BipedMechAI : AIEntity
{
    protected override INavAgent CreateLocomotion()
    {
        return new StateLocomotionBiped(this);
    }
}
