/*
 * Generic base that gives each room subclass a lazily cached static Instance, found on first
 * access as the first registered room of exactly type T.
 */
using System;
using Cinemachine;
using Core;
using UnityEngine;
using Object = UnityEngine.Object;
using GameCode.Data;
using Config;
using GameCode.AI;
using Pathfinding;
using Random = UnityEngine.Random;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using GameCode.UI;
using TMPro;

namespace GameCode
{
    public class Room<T> : Room where T : Room<T>
    {
        private static T _instance = null;

        public static new T Instance
        {
            get
            {
                // The lookup repeats while nothing is found; once found, the room is kept in a
                // static shared by all code using that T.
                if (_instance == null)
                {
                    _instance = RoomManager.instance.FindOfType<T>();
                }

                return _instance;
            }
        }
    }
}
