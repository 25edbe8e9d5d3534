/*
 * A tutorial step that reports the world position of the scene's sponsor controller.
 */
using GameCode.AI;
using UnityEngine;

namespace GameCode {
	public class GuideSponsor : GuideBehaviour {
		public Vector2 FindSponsorPos() {
			return Object.FindObjectOfType<SponsorController>().transform.position;
		}
	}
}
