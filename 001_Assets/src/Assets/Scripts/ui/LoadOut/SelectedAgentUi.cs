using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui.LoadOut
{
    public class SelectedAgentUi : MonoBehaviour
    {
        public Text m_SelectedAgentText;

		// Use this for initialization
		private void Start()
		{
		}

		// Update is called once per frame
		private void Update()
		{
			// Polled every frame, so it follows selection changes without any event.
			m_SelectedAgentText.text = Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager().GetSelectedAgentClass().ToString();
		}
    }
}
