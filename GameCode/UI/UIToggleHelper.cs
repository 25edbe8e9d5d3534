/*
 * State helper for a Toggle: OnToggleValueChange sets "On" when checked and "Off" otherwise.
 */
using UnityEngine.UI;

namespace GameCode.UI
{
	[UnityEngine.RequireComponent(typeof(Toggle))]
	public class UIToggleHelper : UIStateHelper
	{
		private void Awake()
		{
		}

		private void OnToggleValueChange(bool active)
		{
			SetState((!active) ? "Off" : "On");
		}
	}
}
