/*
 * Base for timed car tasks. OnStart resolves the guest's controller and a car controller, taken
 * from the resolved car object or, when that is null, from the guest group's car.
 */
using System;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Core;
using UnityEngine;

namespace GameCode.AI.Tasks
{
	[Serializable]
	public class CarAction : TimeoutAction
	{
		public SharedGameObject guest;
		public SharedGameObject car;
		protected CarController carController;
		protected GuestController guestController;
		
		public override void OnStart()
		{
			base.OnStart();
			
			if (guest.Value == null)
			{
				Dbg.Error($"{GetType()}:guest missing");
				return;
			}
			GameObject c = GetDefaultGameObject(car.Value);
			guestController = guest.Value.GetComponent<GuestController>();
			carController = c ? c.GetComponent<CarController>() : guestController.Group.car;
		}

		/// <summary>
		/// Subclasses check this before acting, because OnStart returns early when the guest is
		/// missing.
		/// </summary>
		protected bool IsValid() => carController != null && guestController !=null;
	}
}
