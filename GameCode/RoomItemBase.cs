/*
 * Declares an empty base class for room items.
 */
using UnityEngine;

namespace GameCode {
	public class RoomItemBase {
	}
}
