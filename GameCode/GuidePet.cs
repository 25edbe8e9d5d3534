/*
 * A tutorial step that, when it begins, gives the player the pet with id freePetId, then refreshes
 * the main UI's tutorial buttons and feature state. Later, it can point the operator UI at that
 * pet's slot.
 */
using System;
using Config;
using Core;
using GameCode.Data;
using GameCode.UI;

namespace GameCode {
	public class GuidePet : GuideBehaviour {
		public int freePetId = 1;

		PetData _freePetData;

		public void AddFreePet() {
			_freePetData = PetData.Add(freePetId);
		}

		public override void OnBegin() {
			base.OnBegin();
			AddFreePet();
			UIController<UIMain>.Instance.UpdateTutorialBindingButtons();
			ClassSingleton<FeatureManager>.instance.SetFeature();
		}

		public override void OnEnterDialogue() {
		}
		
		/// <summary>
		/// Requires OnBegin or AddFreePet to have run first; if no pet was added, it throws.
		/// Otherwise it focuses the pet and returns its slot's world position.
		/// </summary>
		public UnityEngine.Vector2 FocusOnFreePet() {
			if (_freePetData != null) {
				UIController<UIOperator>.Instance.FocusOnPet(_freePetData);
				var slot = UIController<UIOperator>.Instance.FindPetSlot(_freePetData);
				return slot.transform.position;
			}
			throw new Exception("PetDataMissing");
		}
	}
}
