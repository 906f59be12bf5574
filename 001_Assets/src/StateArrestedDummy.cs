/*
 * A placeholder arrested state that stores its constructor arguments and does nothing while the
 * entity's stack holds a StateBasicInteraction. Once none is found, Update builds a real
 * StateArrested from the stored values, gives it this state's network id, registers it as the
 * active state for that id and replaces itself with it.
 */
using UnityEngine;
using UnityEngine.Networking;

public class StateArrestedDummy : State
{
        public StateArrestedDummy(Transform _owner, INavAgent _agent, Vector3 _pos, float _range, NavMeshPath _path, AIEntity _cop, bool _wait, ArrestGroup _arrestGroup, bool _andClearCommands = false) : base(_owner)
        {
                m_agent = _agent;
                m_pos = _pos;
                m_range = _range;
                m_path = _path;
                m_cop = _cop;
                m_wait = _wait;
                m_arrestGroup = _arrestGroup;
                m_andClearCommands = _andClearCommands;
        }

        private string m_DebugName;

        private INavAgent m_agent;
        private Vector3 m_pos;
        private float m_range;
        private NavMeshPath m_path;
        private AIEntity m_cop;
        private bool m_wait;
        private ArrestGroup m_arrestGroup;
        private bool m_andClearCommands;

        public override string ExtraDebugInfo(){ return "StateNetworkDummy: " + m_DebugName; }

        public override bool HandleMessage(Message _msg) { return false; }
        
        public override void OnReplaced(State _state) {}
	public override void OnPush() {}
	protected override void DoPop() {}
	public override bool OnResume(State _state){ return true; }
        public override bool Update()
        {
                // The swap waits until no basic interaction is running anywhere in the stack.
                if (m_AIEntity.m_Stack.Find (typeof(StateBasicInteraction), true) == null)
                {
                	 // The real state is built with no path and no group, so it stops the agent,
                	 // waits the stored range in seconds and skips every group call.
                	 StateArrested _state = new StateArrested (m_Owner, m_agent, m_pos, m_range, null, m_cop, m_wait, null);
                	 _state.m_NID = m_NID;
                	 _state.m_SpawnedFromNetwork = true;
                	 m_AIEntity.ReplaceActiveState(m_NID, _state);
                        // Returning false after the replacement ends this placeholder.
                        ReplaceState(_state);
                        return false;
                }
                return true;
        }
};
