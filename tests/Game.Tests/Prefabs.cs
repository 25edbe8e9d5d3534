using System;
using System.Collections.Generic;
using System.Reflection;
using GameCode;
using GameCode.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// The stand-in's placeholder prefabs, given what the real prefabs hold where the code reads it (the placeholders
    /// leave these parts blank). Player.Reset, which each TestGame.Start and World.Start calls, drops the placeholders:
    /// each test fills its own.
    /// </summary>
    public static class Prefabs
    {
        /// <summary>The placeholder prefab of an address (its last segment a project MonoBehaviour's name), the one the code instantiates.</summary>
        public static GameObject Placeholder(string address) => Addressables.LoadAssetAsync<GameObject>(address).WaitForCompletion();

        /// <summary>Serves at an address a prefab that the repository lacks (art, or a prefab variant); null stops it.</summary>
        public static void Serve(string address, GameObject prefab)
        {
            var prefabs = (Dictionary<string, GameObject>)typeof(Addressables).Assembly
                .GetType("UnityEngine.AddressableAssets.AssetCatalog")
                .GetField("s_Prefabs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (prefab) prefabs[address] = prefab;
            else prefabs.Remove(address);
        }

        /// <summary>
        /// A scene object: a copy of T's placeholder prefab (serialized fields filled), inactive
        /// until the caller has set it up as the scene holds it.
        /// </summary>
        public static T SceneObject<T>(Transform parent, Action<T> setup) where T : Component
        {
            var prefab = Placeholder(typeof(T).Name);
            prefab.SetActive(false);
            var copy = UnityEngine.Object.Instantiate(prefab, parent).GetComponent<T>();
            prefab.SetActive(true);
            setup(copy);
            return copy;
        }

        /// <summary>The placeholder prefab of the project MonoBehaviour T, and its T.</summary>
        public static T Placeholder<T>() where T : Component => Placeholder(typeof(T).Name).GetComponent<T>();

        /// <summary>The prefab that UIManager instantiates for the screen T, with its uiName and the given parts at its root (see Screen).</summary>
        public static T Screen<T>(params Type[] root) where T : UIController => Screen(typeof(T), null, root).GetComponent<T>();

        /// <summary>
        /// The prefab that UIManager instantiates for a screen, with what the real one has at its root: its uiName (the
        /// key UIManager closes it by; the screen's name unless given) and the given parts, most often a Canvas (UIManager
        /// orders the open screens by it) and a UIStateHelper.
        /// </summary>
        public static GameObject Screen(Type screen, string uiName, params Type[] root)
        {
            var prefab = Parts(Placeholder(AssetHelper.UIController(screen.Name)), root);
            ((UIController)prefab.GetComponent(screen)).uiName = uiName ?? screen.Name;
            return prefab;
        }

        /// <summary>
        /// The main screen's prefab (see Screen), its rent-power bar in a panel of its own as the real one has it: UIMain
        /// hides the bar's parent while no power is rented.
        /// </summary>
        public static UIMain Main(params Type[] root)
        {
            var main = Screen<UIMain>(root);
            var bar = main.transform.Find("rentPowerBar");
            if (bar) bar.SetParent(Child(main, "rentPower").transform, false);
            return main;
        }

        /// <summary>The T on the object, added where missing (its serialized arrays load empty, never null, as a saved prefab has them).</summary>
        public static T Part<T>(GameObject go) where T : Component => (T)Part(go, typeof(T));

        /// <summary>Gives the object the components of the types that it lacks, each added as Part adds it; returns the object.</summary>
        public static GameObject Parts(GameObject go, params Type[] types)
        {
            foreach (var type in types) Part(go, type);
            return go;
        }

        private static Component Part(GameObject go, Type type)
        {
            var part = go.GetComponent(type);
            if (part) return part;
            part = go.AddComponent(type);
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.FieldType.IsArray && f.GetValue(part) == null && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    f.SetValue(part, Array.CreateInstance(f.FieldType.GetElementType(), 0));
            return part;
        }

        /// <summary>The camera's glow effect (an image effect of the real prefab), which a selection turns on and off.</summary>
        private sealed class Glow : MonoBehaviour
        {
        }

        /// <summary>The hotel scene's camera, as its prefab holds it: the controller with a camera, a Cinemachine brain and a glow.</summary>
        public static CameraController Camera()
        {
            var camera = Placeholder("CameraController");
            if (!camera.GetComponent<Camera>())
            {
                camera.AddComponent<Camera>().gameObject.AddComponent<Cinemachine.CinemachineBrain>();
                typeof(CameraController).GetField("glower", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(camera.GetComponent<CameraController>(), camera.AddComponent<Glow>());
            }
            return Object.Instantiate(camera).GetComponent<CameraController>();
        }

        /// <summary>A child of a prefab under the given parent, with the components.</summary>
        public static GameObject Child(Component parent, string name, params Type[] components)
        {
            var child = Player.CreatePrefab(name, components);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
