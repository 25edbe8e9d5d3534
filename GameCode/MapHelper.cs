/*
 * Holds the map's spawn points and sponsor placement data and exposes them through a singleton.
 * Walk spawn points are chosen with Utility.Random, and worker points through the PickArray's
 * Pick. The bounds collider is read from the same object on awake.
 */
using System;
using UnityEngine;
using Core;
using UnityEngine.Serialization;

namespace GameCode {
	[Serializable]
	public class SpawnPointArray : PickArray<SpawnPoint> { }

	[Serializable]
	public class SpawnPoint {
		public PosDir[] place;

		public PosDir Get(int index) {
			// An index past the end raises a localized ConfigError instead of the array's own
			// exception. For example, index 3 on a three-entry place array raises ConfigError.
			if (index >= place.Length) {
				throw LocalizationManager.NewException("ConfigError");
			}
			return place[index];
		}

		public PosDir Random() {
			return Utility.Random(place);
		}
	}

	[Serializable]
	public class SponsorInfo {
		public PosDir carSpawnPoint;
		public PosDir carStopPoint;
		public PosDir manStandPoint;
	}
	
	public class MapHelper : Singleton<MapHelper> {
		public SpawnPoint[] walkSpawnPoints;
		public SpawnPointArray workerSpawnPoints;
		/// <summary>
		/// Not serialized; it is filled in OnAwake from a PolygonCollider2D on this object.
		/// </summary>
		[NonSerialized] public Collider2D mapBounds;
		public SponsorInfo sponsorInfo;

		protected override void OnAwake() {
			mapBounds = GetComponent<PolygonCollider2D>();
		}

		public SpawnPoint RandomWalkSpawnPoint() {
			return Utility.Random(walkSpawnPoints);
		}

		public SpawnPoint RandomWorkerSpawnPoint() {
			return workerSpawnPoints.Pick();
		}
	}
}
