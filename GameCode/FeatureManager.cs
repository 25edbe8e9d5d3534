/*
 * Keeps named feature flags in a set and answers whether the tutorial-gated features are usable.
 * Each EnableFeature call pushes the manager through OnFeatureChange, even when the set did not
 * change.
 */
using System.Collections.Generic;
using System.Numerics;
using Config;
using Core;
using GameCode.Data;
using UniRx;
using UnityEngine;

namespace GameCode
{
    public class FeatureManager : ClassSingleton<FeatureManager>
    {
        public HashSet<string> featureSet = new HashSet<string>();
        public Subject<FeatureManager> OnFeatureChange { get; } = new Subject<FeatureManager>();

        /// <summary>
        /// A feature counts as enabled once its guide is completed, and also while that same guide
        /// is running, so the tutorial can use it.
        /// </summary>
        public bool IsPetEnable()
        {
            return PlayerData.Data.IsTutorialCompleted("Guide_Pet") || GuideSystem.CurrentIs("Guide_Pet");
        }

        public bool IsOperatorEnable()
        {
            return PlayerData.Data.IsTutorialCompleted("Guide_Operator") 
                   || GuideSystem.CurrentIs("Guide_Operator");
        }

        public bool IsToyEnable()
        {
            // Toys need a Standard map in addition to the tutorial condition.
            return HotelData.Data.MapType == MapType.Standard && 
                   (PlayerData.Data.IsTutorialCompleted("Guide_Toy") || GuideSystem.CurrentIs("Guide_Toy"));
        }

        public void EnableFeature(string name, bool value)
        {
            if (value)
            {
                // HashSet ignores duplicates and removing a missing name does nothing, so only the
                // notification is certain.
                featureSet.Add(name);
            }
            else
            {
                featureSet.Remove(name);
            }

            SetFeature();
        }

        public bool IsFeatureEnable(string name)
        {
            return featureSet.Contains(name);
        }

        /// <summary>
        /// Public so callers can send a change notification without touching the set.
        /// </summary>
        public void SetFeature()
        {
            OnFeatureChange.OnNext(this);
        }
    }
}
