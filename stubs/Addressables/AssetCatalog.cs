// Stand-in for the Addressables catalogue: how an address, a label or a Resources path resolves here (files under Assets/, placeholder prefabs of project MonoBehaviours).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

namespace UnityEngine.AddressableAssets
{
    /// <summary>
    /// Resolves an address, in this order: a file under the repository's Assets/ folder; a blank placeholder prefab
    /// when the last path segment names a project MonoBehaviour; otherwise an InvalidKeyException, as for an unknown key.
    /// A label names the files of the folder Assets/&lt;label&gt;/; Resources.Load the files under Assets/Resources/.
    /// </summary>
    internal static class AssetCatalog
    {
        /// <summary>Environment variable that points at the Assets folder.</summary>
        internal const string AssetsPathVariable = "STANDIN_ASSETS_PATH";

        private const int MaxDepth = 3;
        private static readonly Assembly s_StandInAssembly = typeof(Object).Assembly;
        private static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
        private static readonly Dictionary<string, (Object asset, int references)> s_Files = new Dictionary<string, (Object, int)>();
        private static string s_FoundRoot;
        private static int s_AssemblyCount;
        private static readonly Dictionary<string, Type> s_Behaviours = new Dictionary<string, Type>();
        private static readonly Dictionary<string, List<Type>> s_ScriptableObjects = new Dictionary<string, List<Type>>();

        static AssetCatalog() => Player.WorldReset += () =>
        {
            s_Prefabs.Clear();
            s_Files.Clear();
        };

        // ---- the Assets folder ----

        /// <summary>STANDIN_ASSETS_PATH, else the first Assets/ folder above the program's folder or the current folder.</summary>
        internal static string AssetsRoot
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(AssetsPathVariable);
                if (!string.IsNullOrEmpty(path)) return Path.GetFullPath(path);
                return s_FoundRoot ??= FindAssets(AppContext.BaseDirectory) ?? FindAssets(Directory.GetCurrentDirectory());
            }
        }

        private static string FindAssets(string start)
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                var assets = Path.Combine(dir.FullName, "Assets");
                if (Directory.Exists(assets)) return assets;
            }
            return null;
        }

        /// <summary>The file that an address "Assets/…" names, or null.</summary>
        private static string FileOf(string address)
        {
            if (!address.StartsWith("Assets/", StringComparison.Ordinal)) return null;
            var root = AssetsRoot;
            if (root == null) return null;
            var path = Path.Combine(root, address.Substring("Assets/".Length));
            return File.Exists(path) ? path : null;
        }

        // ---- keys ----

        internal static string AddressOf(object key) => key switch
        {
            string s => s,
            IResourceLocation location => location.PrimaryKey,
            AssetReference reference => reference.RuntimeKey as string,
            _ => key?.ToString()
        };

        internal static Exception InvalidKey(object key, Type type) => new InvalidKeyException(key, type);

        /// <summary>True when the address resolves to an asset of the type.</summary>
        internal static bool Exists(string address, Type type)
        {
            if (string.IsNullOrEmpty(address)) return false;
            var file = FileOf(address);
            if (file != null) return FileAssetType(file, type) != null || type.IsAssignableFrom(typeof(GameObject)) || BlankType(type) != null;
            var behaviour = ProjectBehaviour(LastSegment(address));
            return behaviour != null && (type.IsAssignableFrom(typeof(GameObject)) || type.IsAssignableFrom(behaviour));
        }

        // ---- loading ----

        /// <summary>Loads the asset at the address as the type, or throws InvalidKeyException.</summary>
        internal static Object Load(object key, Type type)
        {
            var address = AddressOf(key);
            if (string.IsNullOrEmpty(address)) throw InvalidKey(key, type);
            var file = FileOf(address);
            if (file != null) return LoadFile(file, type) ?? throw InvalidKey(key, type);
            var prefab = Prefab(address);
            if (prefab == null) throw InvalidKey(key, type);
            if (type.IsAssignableFrom(typeof(GameObject))) return prefab;
            if (typeof(Component).IsAssignableFrom(type) && prefab.GetComponent(type) is Component component) return component;
            throw InvalidKey(key, type);
        }

        /// <summary>The placeholder prefab of an address whose last segment names a project MonoBehaviour, or null.</summary>
        internal static GameObject Prefab(string address)
        {
            if (s_Prefabs.TryGetValue(address, out var cached) && cached) return cached;
            var name = LastSegment(address);
            var type = ProjectBehaviour(name);
            if (type == null) return null;
            return s_Prefabs[address] = BlankPrefab(name, type);
        }

        /// <summary>A blank prefab holding the project MonoBehaviour (nothing when null), its serialized fields filled.</summary>
        private static GameObject BlankPrefab(string name, Type type)
        {
            if (type == null) return Player.CreatePrefab(name);
            var prefab = Player.CreatePrefab(name, type);
            Fill(prefab.GetComponent(type), prefab, new List<Type> { type }, 0);
            return prefab;
        }

        /// <summary>The addresses of a label's files that load as the type: the files of its folder Assets/&lt;label&gt;/.</summary>
        internal static object[] LabelAddresses(string label, Type type)
        {
            var folder = AssetsRoot == null || string.IsNullOrEmpty(label) ? null : Path.Combine(AssetsRoot, label);
            if (!Directory.Exists(folder)) return Array.Empty<object>();
            return Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => "Assets/" + label + "/" + Path.GetFileName(f)).Where(a => Exists(a, type)).ToArray<object>();
        }

        /// <summary>Resources.Load: the file Assets/Resources/&lt;path&gt;.&lt;extension&gt; loaded as the type, or null.</summary>
        internal static Object LoadResource(string path, Type type)
        {
            var folder = AssetsRoot == null ? null : Path.GetDirectoryName(Path.Combine(AssetsRoot, "Resources", path));
            var file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            return file == null ? null : LoadFile(file, type);
        }

        /// <summary>Called when a load of a file asset is released: the last release forgets the asset.</summary>
        internal static void ReleaseFile(Object asset)
        {
            foreach (var pair in s_Files.ToArray())
            {
                if (!ReferenceEquals(pair.Value.asset, asset)) continue;
                if (pair.Value.references <= 1) s_Files.Remove(pair.Key);
                else s_Files[pair.Key] = (asset, pair.Value.references - 1);
                return;
            }
        }

        /// <summary>
        /// A .asset file is the JSON (JsonUtility's format) of a ScriptableObject; another file loads as a blank object of
        /// the requested type (for GameObject a blank prefab, holding the project MonoBehaviour whose name is the file's
        /// text, as for an address that names it). Loads of one file as one class share the asset until released.
        /// </summary>
        private static Object LoadFile(string file, Type type)
        {
            var assetType = FileAssetType(file, type) ?? (type.IsAssignableFrom(typeof(GameObject)) ? typeof(GameObject) : BlankType(type));
            if (assetType == null) return null;
            var cacheKey = file + "|" + assetType.FullName;
            if (s_Files.TryGetValue(cacheKey, out var cached))
            {
                s_Files[cacheKey] = (cached.asset, cached.references + 1);
                return cached.asset;
            }
            var name = Path.GetFileNameWithoutExtension(file);
            Object asset;
            if (typeof(ScriptableObject).IsAssignableFrom(assetType) && file.EndsWith(".asset", StringComparison.OrdinalIgnoreCase))
            {
                var so = ScriptableObject.CreateInstance(assetType);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                asset = so;
            }
            else if (assetType == typeof(GameObject))
            {
                asset = BlankPrefab(name, ProjectBehaviour(File.ReadAllText(file).Trim()));
            }
            else
            {
                asset = Blank(assetType);
                if (asset == null) return null;
            }
            asset.name = name;
            s_Files[cacheKey] = (asset, 1);
            return asset;
        }

        /// <summary>
        /// The class of a .asset file: the ScriptableObject subclass of the requested type whose name is the file name
        /// without a trailing _&lt;digits&gt;, else the requested type itself when it is a concrete ScriptableObject.
        /// </summary>
        private static Type FileAssetType(string file, Type type)
        {
            if (!file.EndsWith(".asset", StringComparison.OrdinalIgnoreCase)) return null;
            if (!type.IsAssignableFrom(typeof(ScriptableObject)) && !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            var className = Regex.Replace(Path.GetFileNameWithoutExtension(file), "_[0-9]+$", "");
            var named = ScriptableObjectsNamed(className).FirstOrDefault(type.IsAssignableFrom);
            if (named != null) return named;
            return typeof(ScriptableObject).IsAssignableFrom(type) && IsConcrete(type) ? type : null;
        }

        private static Type BlankType(Type type)
        {
            if (!typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) return null;
            return IsConcrete(type) && type != typeof(Object) ? type : null;
        }

        // ---- project types ----

        private static string LastSegment(string address)
        {
            var slash = address.LastIndexOf('/');
            return slash < 0 ? address : address.Substring(slash + 1);
        }

        private static bool IsConcrete(Type t) => !t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters;

        private static bool IsProjectType(Type t) => t.Assembly != s_StandInAssembly && !IsFrameworkAssembly(t.Assembly);

        private static bool IsFrameworkAssembly(Assembly a)
        {
            var name = a.GetName().Name ?? "";
            return name == "mscorlib" || name == "netstandard" || name.StartsWith("System", StringComparison.Ordinal)
                   || name.StartsWith("Microsoft", StringComparison.Ordinal) || name.StartsWith("Newtonsoft", StringComparison.Ordinal);
        }

        /// <summary>The concrete MonoBehaviour subclass of a loaded (non-stand-in) assembly that has this name.</summary>
        private static Type ProjectBehaviour(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            IndexTypes();
            return s_Behaviours.TryGetValue(name, out var type) ? type : null;
        }

        /// <summary>The concrete ScriptableObject subclasses of the loaded assemblies that have this name.</summary>
        private static List<Type> ScriptableObjectsNamed(string name)
        {
            IndexTypes();
            return s_ScriptableObjects.TryGetValue(name, out var types) ? types : new List<Type>();
        }

        /// <summary>Indexes the types of the loaded assemblies (again when more assemblies were loaded).</summary>
        private static void IndexTypes()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (assemblies.Length == s_AssemblyCount) return;
            s_AssemblyCount = assemblies.Length;
            s_Behaviours.Clear();
            s_ScriptableObjects.Clear();
            var types = assemblies.Where(a => !a.IsDynamic && !IsFrameworkAssembly(a))
                .SelectMany(TypesOf)
                .Where(IsConcrete)
                .OrderBy(t => t.Assembly == s_StandInAssembly ? 1 : 0)
                .ThenBy(t => t.FullName, StringComparer.Ordinal);
            foreach (var type in types)
            {
                if (typeof(MonoBehaviour).IsAssignableFrom(type) && type.Assembly != s_StandInAssembly && !s_Behaviours.ContainsKey(type.Name))
                {
                    s_Behaviours[type.Name] = type;
                }
                else if (typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    if (!s_ScriptableObjects.TryGetValue(type.Name, out var list)) s_ScriptableObjects[type.Name] = list = new List<Type>();
                    list.Add(type);
                }
            }
        }

        private static IEnumerable<Type> TypesOf(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        // ---- placeholders ----

        /// <summary>
        /// Fills the serialized fields (public or [SerializeField], declared on project types) of a placeholder:
        /// a GameObject, Transform or concrete Component field gets a child of the owner (with that component; a project
        /// MonoBehaviour is filled in turn), another Object type gets a blank instance, a null array or list an empty one,
        /// a [Serializable] class a new instance filled the same way. Abstract types stay null; a type already on the path,
        /// or one past the depth limit, stays null too.
        /// </summary>
        private static void Fill(object target, GameObject owner, List<Type> path, int depth)
        {
            for (var t = target.GetType(); t != null && t != typeof(object) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                if (!IsProjectType(t)) continue;
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized) continue;
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                    if (field.GetValue(target) != null) continue;
                    var value = Placeholder(field.FieldType, field.Name, owner, path, depth);
                    if (value != null) field.SetValue(target, value);
                }
            }
        }

        private static object Placeholder(Type type, string name, GameObject owner, List<Type> path, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (type == typeof(GameObject)) return Child(name, owner);
                if (type == typeof(Transform) || type == typeof(RectTransform)) return Child(name, owner).transform;
                if (typeof(Component).IsAssignableFrom(type))
                {
                    if (!IsConcrete(type) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour)) return null;
                    var project = IsProjectType(type);
                    if (project && (depth >= MaxDepth || path.Contains(type))) return null;
                    var component = Child(name, owner).AddComponent(type);
                    if (project)
                    {
                        path.Add(type);
                        Fill(component, component.gameObject, path, depth + 1);
                        path.RemoveAt(path.Count - 1);
                    }
                    return component;
                }
                var blank = Blank(BlankType(type));
                if (blank != null) blank.name = name;
                return blank;
            }
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type.IsClass && type.IsSerializable && IsConcrete(type) && !typeof(Delegate).IsAssignableFrom(type)
                && !typeof(IEnumerable).IsAssignableFrom(type) && !IsFrameworkAssembly(type.Assembly))
            {
                if (depth >= MaxDepth || path.Contains(type)) return null;
                var instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                path.Add(type);
                Fill(instance, owner, path, depth + 1);
                path.RemoveAt(path.Count - 1);
                return instance;
            }
            return null;
        }

        private static GameObject Child(string name, GameObject owner)
        {
            var child = Player.CreatePrefab(name);
            child.transform.SetParent(owner.transform, false);
            return child;
        }

        /// <summary>A blank object of the type (null when the type has no constructor without arguments).</summary>
        private static Object Blank(Type type)
        {
            if (type == null) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return ScriptableObject.CreateInstance(type);
            try
            {
                return (Object)Activator.CreateInstance(type, true);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
