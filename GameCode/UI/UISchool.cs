/*
 * Lists one training slot row for every school config entry. OnOpen rebuilds all rows, then
 * subscribes to replacements and additions in the player's school slot collection until the screen
 * closes. Each change redraws only the rows whose Slot matches the changed slot.
 */
using Config;
using Core;
using GameCode.Data;
using UniRx;
using UnityEngine;

namespace GameCode.UI
{
	public class UISchool : UIController
	{
		[SerializeField]
		private UISchoolTrainSlotList schoolTrainSlots;
		
		protected override void OnAwake()
		{
			schoolTrainSlots.Init(16);
		}

		protected override void OnOpen()
		{
			UpdateSlots();

			PlayerData.Data.School.Slots.ObserveReplace().Subscribe(re =>
			{
				UpdateSlot(re.NewValue);
			}).AddTo(closeDisposable);

			PlayerData.Data.School.Slots.ObserveAdd().Subscribe(ae =>
			{
				UpdateSlot(ae.Value);
			}).AddTo(closeDisposable);
		}

		private void UpdateSlots()
		{
			schoolTrainSlots.Clear();
			var list = ConfigSource<ConfigSchool.Data>.FindAll<ConfigSchool>();
			foreach (var config in list)
			{
				var item = schoolTrainSlots.SpawnItem();
				var slot = PlayerData.Data.School.FindOfId(config.id);
				item.UpdateSlot(slot, config);
			}
		}

		/// <summary>
		/// Rows are matched by equality with item.Slot, so only rows holding that slot are redrawn,
		/// using the data they already hold.
		/// </summary>
		private void UpdateSlot(SchoolSlotData slot)
		{
			foreach (var item in schoolTrainSlots.pool)
			{
				if (item.Slot == slot)
				{
					item.UpdateSlot();
				}
			}
		}
	}
}
