using UnityEngine;

/// <summary>
/// Quest step that activates its children after m_WaitTime seconds; the remaining time is saved and
/// resumed on load.
/// </summary>
public class QWait : QBase, IQ_Destructable
{
    [System.Serializable]
    public class SaveQWait : QSave
    {
        public float m_RemainingTimeToWait = 0;

        public SaveQWait() { }

        public SaveQWait(QBase q) : base(q) 
        {
            // An inactive step has not started, so the full wait time is stored.
            if (!q.gameObject.activeInHierarchy)
            {
                m_RemainingTimeToWait = ((QWait)q).m_WaitTime;
            }
            else
            {
                //Check how much time is remaining on the timer.
                float waitTimeRemaining = CallbackManager.CallbackTimeRemaining(((QWait)q).WaitCallbackDelegate);
                // Negative remaining time from the callback manager is stored as 0, which on load
                // starts no timer and so never activates the children.
                m_RemainingTimeToWait = waitTimeRemaining > 0 ? waitTimeRemaining : 0;
            }
        }
    }

    public float m_WaitTime;

    private bool m_HasBeenInitialised;

    public override QSave ToSave()
    {
        return new SaveQWait(this);
    }

    public override void FromSave(QSave a)
    {
        base.FromSave(a);
        if (a is SaveQWait)
        {
            //If we are currently waiting on a timer, make sure we've stopped it.
            if (m_HasBeenInitialised)
            {
                Stop();
            }//otherwise, this is the first time we're loading in, and we want to check if we want to override the wait time.

            //Check to see if our save data says that a wait time should be overriden.
            float remainingWaitTime = ((SaveQWait)a).m_RemainingTimeToWait;
            //A negative remaining time falls back to the original wait time.
            if (remainingWaitTime < 0)
            {
                remainingWaitTime = m_WaitTime;
            }

            //If the game object is active in heirarchy and the wait time is greater than 0,
            if (gameObject.activeInHierarchy && remainingWaitTime > 0)
            {
                CallbackManager.AddDelayCallback(WaitCallbackDelegate, remainingWaitTime, true);
                m_HasBeenInitialised = true;
            }
        }
    }

    protected override void PerformAction()
    {
        base.PerformAction();

        // Guards against starting a second timer if PerformAction runs again.
        if (!m_HasBeenInitialised)
        {
            m_HasBeenInitialised = true;
            CallbackManager.AddDelayCallback(WaitCallbackDelegate, m_WaitTime, true);
        }
    }

    public void WaitCallbackDelegate()
    {
        // All direct children are activated together when the timer fires.
        foreach (Transform t in transform)
        {
            t.gameObject.SetActive(true);
        }
        Stop();
    }

    private void Stop()
    {
        CallbackManager.RemoveDelayedCallback( WaitCallbackDelegate );
        m_HasBeenInitialised = false; //Needed so we can call Perform again on a load
    }

    public void Destructor()
    {
        Stop();
    }
}
