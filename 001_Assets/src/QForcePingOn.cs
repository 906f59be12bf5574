/*
 * Switches on the ping of the nearest parent quest element each time this step is performed.
 */
using UnityEngine;

public class QForcePingOn : QBase {

    protected override void PerformAction() {
        base.PerformAction();
        QuestElement parent = QuestElement.FindParentQuestElement(transform);       
        parent.ActivatePing();
    }
}
