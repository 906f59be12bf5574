using UnityEngine;
using UnityEngine.UI;

public partial class EventPopUpUi
{
}
