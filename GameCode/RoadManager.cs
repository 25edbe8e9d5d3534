using System;
using System.Collections.Generic;
using Core;
using GameCode.Data;
using UnityEngine;

namespace GameCode
{
    /// <summary>
    /// The hotel scene's roads. Each road keeps the cars on it in driving order, by the path they
    /// still have to run, so a car can find the one in front and brake behind it.
    /// </summary>
    public class RoadManager : Singleton<RoadManager>
    {
        public Road[] roads;

        /// <summary>
        /// A road to drive in (leave false) or out (leave true); random picks any of them,
        /// otherwise the first.
        /// </summary>
        public Road FindRoad(bool leave, bool random)
        {
            var found = new List<Road>(roads.Length);
            foreach (var road in roads)
            {
                if (road.leave == leave)
                    found.Add(road);
            }

            if (found.Count <= 0)
                return null;
            return random ? found[UnityEngine.Random.Range(0, found.Count)] : found[0];
        }

        public Road FindRoadOfRunner(GameObject runner)
        {
            foreach (var road in roads)
            {
                if (road.FindRunner(runner) != null)
                    return road;
            }

            return null;
        }

        public RoadRunner FindRunner(GameObject runner)
        {
            foreach (var road in roads)
            {
                var r = road.FindRunner(runner);
                if (r != null)
                    return r;
            }

            return null;
        }

        public void RemoveRunner(GameObject runner)
        {
            foreach (var road in roads)
            {
                road.RemoveRunner(runner);
            }
        }

        [Serializable]
        public class Road
        {
            public bool leave;
            public PosDir start;
            public PosDir end;

            [NonSerialized] private List<RoadRunner> _runners;

            /// <summary>
            /// Sorted by path left, so the car in front comes first.
            /// </summary>
            private List<RoadRunner> Runners => _runners ??= new List<RoadRunner>(16);

            public Vector2 StartPos => start.position;
            public Vector2 EndPos => end.position;
            public float Length => Vector2.Distance(StartPos, EndPos);

            public RoadRunner FindRunner(GameObject runner)
            {
                foreach (var r in Runners)
                {
                    if (r.runner == runner)
                        return r;
                }

                return null;
            }

            /// <summary>
            /// Puts the runner in line behind every car with less path left.
            /// </summary>
            public void InsertRunnerByPathLeft(GameObject runner, float pathLeft)
            {
                var index = 0;
                while (index < Runners.Count && Runners[index].pathLeft <= pathLeft)
                    index++;
                Runners.Insert(index, new RoadRunner(this, runner, pathLeft));
            }

            public void RemoveRunner(GameObject runner)
            {
                Runners.RemoveAll(r => r.runner == runner);
            }

            public RoadRunner FindFront(RoadRunner runner)
            {
                var index = Runners.IndexOf(runner);
                return index > 0 ? Runners[index - 1] : null;
            }
        }

        public class RoadRunner
        {
            public readonly Road road;
            public readonly GameObject runner;
            public float pathLeft;

            public RoadRunner(Road road, GameObject runner, float pathLeft)
            {
                this.road = road;
                this.runner = runner;
                this.pathLeft = pathLeft;
            }

            public RoadRunner FindFront()
            {
                return road.FindFront(this);
            }

            /// <summary>
            /// Counts down the path left at the cars' move speed, for the frames the car moves.
            /// </summary>
            public void MoveRoad(float deltaTime)
            {
                pathLeft -= HotelData.Data.Config.carMoveSpeed * deltaTime;
            }
        }
    }
}
