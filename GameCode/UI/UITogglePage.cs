/*
 * Ties tab toggles to a SimpleState of pages. Init builds the state with one slot per toggle,
 * registers enum T for target, and wires each toggle so turning it on fires the state at its
 * index. OpenPage turns a toggle on by name or default. Refresh does that on first use and
 * otherwise restarts the state.
 */
using System;
using System.Linq;
using Core;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
	[Serializable]
	public class UITogglePage
	{
		[Serializable]
		public class ToggleInfo
		{
			public string name;

			public Toggle toggle;

			public bool isDefault;
		}

		public ToggleInfo[] toggles;

		public SimpleState state;

		public int Page => state.CurrId;

		public bool IsPage(int name)
		{
			return state.IsState(name);
		}

		public void SetActive(bool active)
		{
			ToggleInfo[] array = toggles;
			foreach (ToggleInfo toggleInfo in array)
			{
				toggleInfo.toggle.interactable = active;
			}
		}

		public ToggleInfo Find(string name)
		{
			return toggles.FirstOrDefault((ToggleInfo t) => t.name == name);
		}

		public void Init<T>(MonoBehaviour target)
		{
			state = new SimpleState(toggles.Length);
			StateExtension.RegisterEnums<T>(state, target);
			// If the counts differ, no toggle is wired; otherwise each toggle fires the state at
			// its own array index.
			if (state.StateCount != toggles.Length)
			{
				Dbg.ErrorT(this, "StatesAndTogglesNotMatch");
				return;
			}
			for (int i = 0; i < toggles.Length; i++)
			{
				ToggleInfo toggleInfo = toggles[i];
				// Copies i so each listener keeps its own index instead of the loop's final value.
				int toggleIndex = i;
				toggleInfo.toggle.onValueChanged.AddListener(delegate(bool on)
				{
					if (on)
					{
						state.FireStateOfIndex(toggleIndex);
					}
				});
			}
		}

		public bool ZeroTimes => !state.HasState();

		public void OpenLastPage()
		{
			state.Restart();
		}

		public void OpenPage(string pageName = null)
		{
			// Without a name, the first toggle marked isDefault is used; an unknown name, or no
			// default, leaves every toggle unchanged.
			ToggleInfo toggleInfo = ((pageName != null) ? toggles.FirstOrDefault((ToggleInfo t) => t.name == pageName) : toggles.FirstOrDefault((ToggleInfo t) => t.isDefault));
			if (toggleInfo != null)
			{
				UITool.SetToggle(toggleInfo.toggle, value: true, force: true);
			}
		}

		public void Refresh(string pageName = null)
		{
			if (ZeroTimes)
			{
				OpenPage(pageName);
				return;
			}
			state.Restart();
		}
	}
}
