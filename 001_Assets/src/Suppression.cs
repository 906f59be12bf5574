using UnityEngine;

public class Suppression : MonoBehaviour {
	private const float m_SuppressionMax = 60;
	private float m_SuppressedAmount = 0;
	private float m_SuppressedTippingPoint = 30;
	private float m_SuppressionDrain = 5;

	private void Start () {
		//Find the entity. Suppression must be on the entity game object or below
		Transform t = this.transform;
		// Checks this object first, then each parent upward.
		while (t != null && t.GetComponent<AIEntity>() == null) {
			t = t.parent;
		}

		if (t == null) {
			Debug.LogError(this.name + " has no AIEntity in it or above it ", this.gameObject);
		}
	}

	//DoSuppression increases the supressed value
	//And logs when it gets above the tipping point
	public void DoSuppression (float amount) {
		float prevSuppressedAmount = m_SuppressedAmount;
		m_SuppressedAmount += amount;
		// Caps the value at 60, so 50 plus 20 gives 60.
		if (m_SuppressedAmount > m_SuppressionMax) {
			m_SuppressedAmount = m_SuppressionMax;
		}

		// Logs only on the crossing itself, so repeated hits above 30 stay quiet.
		if(prevSuppressedAmount <= m_SuppressedTippingPoint && m_SuppressedAmount > m_SuppressedTippingPoint)
		{
			Debug.Log("If over tipping point send a message to the AIEntity that the entity is suppressed");
		}
	}

	//Update the drains on the suppression
	public void Update () {
		if (m_SuppressedAmount > 0) {
			float prevSuppressedAmount = m_SuppressedAmount;
			// Drains 5 per second, so a full 60 falls to the tipping point in 6 seconds and to
			// zero in 12.
			m_SuppressedAmount -= Time.deltaTime*m_SuppressionDrain;
			if(m_SuppressedAmount <= 0)
			{
				m_SuppressedAmount = 0;
			}

			// Landing exactly on 30 logs nothing; the log waits until the value drops below it.
			if(prevSuppressedAmount >= m_SuppressedTippingPoint && m_SuppressedAmount < m_SuppressedTippingPoint)
			{
				Debug.Log("If under the tipping point send a message to the AIEntity that the entity is nolonger suppressed");
			}
		}
	}
}
