/*
 * A tutorial step that walks the player through buying and placing a toy. It grants gems equal to
 * the price of toy 2, finds the store and bag slots for that toy, and writes each slot's position
 * to the behaviour tree's FingerPos variable. AddSampleToyGems must run before either slot finder,
 * because it sets _sampleToy, which they focus on and search for.
 */
using System;
using Config;
using Core;
using GameCode.Data;
using GameCode.UI;
using UnityEngine;

namespace GameCode
{
	public class GuideToy : GuideBehaviour {
		const int SampleToyId = 2;
		
		ConfigToy.Data _sampleToy;
		
		public void AddSampleToyGems() {
			_sampleToy = ConfigToy.FindOfId(SampleToyId, true);
			PlayerData.Data.AddGems((int)_sampleToy.price, true);
		}

		public Vector2 FindSpringPos() {
			return UnityEngine.Object.FindObjectOfType<SpringPool>().transform.position;
		}
		
		public void OpenStorePage() {
			UIController<UIToyBox>.Instance.OpenStorePage();
		}

		public void FindSampleToyStoreSlot() {
			var box = UIController<UIToyBox>.Instance;
			
			box.FocusOnStoreToy(_sampleToy);
			
			var slot = box.FindSlot(_sampleToy);
			// When no slot is found, this throws, so FingerPos is written only for a slot that
			// exists.
			if (slot == null)
				throw new Exception("ToySlotNotFound");
			
			BehaviorTree.SetVariableValue("FingerPos", (Vector2)slot.buy.transform.position);
		}
		
		public Vector2 FindMyBagButtonPos() {
			return UIController<UIToyBox>.Instance.page.Find("Bag").toggle.transform.position;
		}
		
		public void OpenBagPage() {
			UIController<UIToyBox>.Instance.OpenBagPage();
		}
		
		public void FindSampleToyBagSlot() {
			var box = UIController<UIToyBox>.Instance;
			
			box.FocusOnBagToy(_sampleToy);
			
			var slot = box.FindBagSlot(_sampleToy);
			if (slot == null)
				throw new Exception("ToySlotNotFound");
			
			// The bag slot's own position is used, whereas the store slot points at its buy
			// button.
			BehaviorTree.SetVariableValue("FingerPos", (Vector2)slot.transform.position);
		}
		
		public void ListenToToyAction() {
			// Each onPlace event sets the tree's ToyPlaced flag to true, which lets the tutorial
			// notice the placement.
			ClassSingleton<ToySystem>.instance.onPlace.Add(_ => {
				BehaviorTree.SetVariableValue("ToyPlaced", true);
			}, 1);
		}

		/// <summary>
		/// Unlike the pet step, nothing is granted when this step begins.
		/// </summary>
		public override void OnBegin() {
			base.OnBegin();
			UIController<UIMain>.Instance.UpdateTutorialBindingButtons();
			ClassSingleton<FeatureManager>.instance.SetFeature();
		}
	}
}
