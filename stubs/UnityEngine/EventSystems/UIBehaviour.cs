// Part of the engine stand-in: UnityEngine.EventSystems.UIBehaviour, the base of the UI components.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		// Active in the hierarchy and enabled, as the engine checks before a UI component reacts.
		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}
}
