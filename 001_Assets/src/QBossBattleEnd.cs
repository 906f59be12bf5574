/*
 * Ends the game through Manager GameOver(true, true) when this action runs.
 */
using System;
using UnityEngine;

[Serializable]
public class QBossBattleEnd : QBase {
  protected override void PerformAction() {
    base.PerformAction();
    Manager.ptr.GameOver(true, true);
  }
}
