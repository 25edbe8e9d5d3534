// Stand-in for Behavior Designer's BehaviorManager: the component that ticks every enabled tree (each frame, every N seconds, or on Tick).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    public enum UpdateIntervalType
    {
        EveryFrame,
        SpecifySeconds,
        Manual
    }

    /// <summary>
    /// Holds the enabled trees. Tick() runs each of them once; its Update does that every frame (EveryFrame), every
    /// UpdateIntervalSeconds (SpecifySeconds), or never (Manual: the game calls Tick). EnableBehavior creates one when none exists.
    /// </summary>
    public class BehaviorManager : MonoBehaviour
    {
        public static BehaviorManager instance;

        [SerializeField] private UpdateIntervalType updateInterval = UpdateIntervalType.EveryFrame;
        [SerializeField] private float updateIntervalSeconds;

        [NonSerialized] private List<Behavior> behaviorTrees = new List<Behavior>();
        [NonSerialized] private float m_LastTickTime;

        public UpdateIntervalType UpdateInterval
        {
            get => updateInterval;
            set => updateInterval = value;
        }

        public float UpdateIntervalSeconds
        {
            get => updateIntervalSeconds;
            set => updateIntervalSeconds = value;
        }

        /// <summary>The enabled trees, in the order they are ticked.</summary>
        public List<Behavior> BehaviorTrees => behaviorTrees;

        internal static BehaviorManager GetOrCreate()
        {
            if (instance == null) new GameObject("Behavior Manager").AddComponent<BehaviorManager>();
            return instance;
        }

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }

        private void Update()
        {
            switch (updateInterval)
            {
                case UpdateIntervalType.EveryFrame:
                    Tick();
                    break;
                case UpdateIntervalType.SpecifySeconds:
                    if (Time.time - m_LastTickTime < updateIntervalSeconds) break;
                    m_LastTickTime = Time.time;
                    Tick();
                    break;
            }
        }

        /// <summary>Ticks every enabled tree once; a tree that throws is logged and the others still run.</summary>
        public void Tick()
        {
            foreach (var tree in behaviorTrees.ToArray())
            {
                if (tree == null || !behaviorTrees.Contains(tree)) continue;
                try
                {
                    tree.Tick();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, tree);
                }
            }
        }

        internal void Add(Behavior tree)
        {
            if (!behaviorTrees.Contains(tree)) behaviorTrees.Add(tree);
        }

        internal void Remove(Behavior tree) => behaviorTrees.Remove(tree);
    }
}
