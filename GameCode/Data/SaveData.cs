/*
 * Base classes for saved player data. SaveData<T> holds a dirty flag, a save time and a
 * CompositeDisposable lifetime, and takes its storage path from the SaveDataAttribute that
 * SaveTypes finds for T; types marked as arrays save one file per Id under TypePath. ListSaveData
 * keeps one lazily loaded static collection of every instance, and SingleSaveData keeps one lazily
 * loaded instance. Both register with SaveSystem so it can call SaveManagedData. SaveTypes scans
 * one assembly once for attributed types and indexes them by the type's hash code.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core;
using GameCode.AI;
using UniRx;
using Debug = UnityEngine.Debug;

namespace GameCode.Data
{
    /// <summary>
    /// 存储代理
    /// </summary>
    public abstract class SaveData<T> : ISavePlayerData where T : SaveData<T>, new()
    {
        /// <summary>
        /// For array types the Id becomes part of the file name, and ReactiveDataCollection.Find
        /// matches on it.
        /// </summary>
        public abstract int Id { get; }
        public float SaveTime { get; set; }
        protected CompositeDisposable lifeTime;

        /// <summary>
        /// 数据是否有修改,如果修改,保存时会执行
        /// </summary>
        public bool IsDirty { get; set; } = true;

        public bool Disposed { get; set; } = false;

        /// <summary>
        /// 存储文件路径(Array类型按Id分文件)
        /// </summary>
        public virtual string SaveFile => IsArray ? TypePath + "/" + Id : TypePath;

        #region static

        public static string TypePath => SavePath.GetPath<T>();

        /// <summary>
        /// Looked up again on every access through SaveTypes.Find.
        /// </summary>
        private static bool IsArray => SaveTypes.Find<T>().attribute.array;

        #endregion

        #region Event

        public virtual void OnCreate()
        {
            // Fresh data gets its own lifetime container; loaded data gets one in OnLoad instead.
            lifeTime = new CompositeDisposable();
        }


        public virtual void OnBeforeSave()
        {
        }

        public virtual void OnLoad()
        {
            //玩家登陆后只加载一次，不处理生命周期
            lifeTime = new CompositeDisposable();
            // IsDirty starts true so new data is written on the first save. Data just read from
            // storage starts clean.
            IsDirty = false;
        }

        public virtual void OnSave()
        {
            IsDirty = false;
            // Time.time is seconds since the game started, not a clock time.
            SaveTime = UnityEngine.Time.time;
        }

        public virtual void Dispose()
        {
            // The null check covers data disposed before OnCreate or OnLoad ever made a lifetime.
            lifeTime?.Dispose();
            Disposed = true;
        }

        public void Remove()
        {
            // The file is deleted before Dispose. For list data, Dispose also removes the entry
            // from the shared collection.
            SaveExtension.DeleteFile(this);
            Dispose();
        }

        #endregion

        #region static 加载

        /// <summary>
        /// 加载集合(类型标记为Array)
        /// </summary>
        /// <returns></returns>
        public static List<T> LoadList()
        {
            // Non-array types return null, not an empty list.
            switch (IsArray)
            {
                case true:
                    return ClassSingleton<SaveSystem>.instance.LoadDataFolder<T>(TypePath);
            }

            return null;
        }


        /// <summary>
        /// 加载本身的数据
        /// </summary>
        /// <returns></returns>
        public static T LoadData()
        {
            return ClassSingleton<SaveSystem>.instance.LoadDataFile<T>(TypePath);
        }

        public static T LoadOfHotel(int hotelId)
        {
            // The given id names the local hotel: load from the normal path. For any other hotel,
            // read from its composed path, and turn any exception into null.
            switch (SavePath.IsHotel(hotelId))
            {
                case true:
                    //加载本地数据
                    return LoadData();
            }

            try
            {
                return ClassSingleton<SaveSystem>.instance.LoadFile<T>(SavePath.ComposeHotelDataPath<T>(hotelId.ToString()));
            }
            catch
            {
                return null;
            }
        }

        #endregion

        #region

        public static bool Exist()
        {
            // Checks TypePath, which for array types is the folder, not a single entry's file.
            return ClassSingleton<SaveSystem>.instance.ExistFile(TypePath);
        }

        #endregion
    }


    public static class SaveTypes
    {
        private static DictList<SaveTypeMetaData> _types;

        /// <summary>
        /// Built on first access and kept for the process. Only types in the assembly that defines
        /// SaveData&lt;&gt; are scanned, and only those with SaveDataAttribute are kept. Each entry
        /// is keyed by DictKey, the type's hash code.
        /// </summary>
        public static DictList<SaveTypeMetaData> Types => _types ??= new DictList<SaveTypeMetaData>(Assembly.GetAssembly(typeof
                (SaveData<>))
            .GetTypes()
            .Select(t => new SaveTypeMetaData()
            {
                type = t,
                attribute = t.GetCustomAttribute<SaveDataAttribute>(),
            })
            .Where(t => t.attribute != null)
            .ToArray());

        /// <summary>
        /// typeof(T).GetHashCode matches the DictKey stored for each SaveTypeMetaData.
        /// </summary>
        public static SaveTypeMetaData Find<T>() => Types.Find(typeof(T).GetHashCode());
    }

    public class SaveTypeMetaData : IDictListEntry<int>
    {
        public System.Type type;
        public SaveDataAttribute attribute;
        public int DictKey => type.GetHashCode();

    }

    /// <summary>
    /// 响应数据集合
    /// </summary>
    public class ReactiveDataCollection<T> : ReactiveCollection<T>, IManagedData where T : class, ISavePlayerData
    {
        #region Save

        /// <summary>
        /// 保存队列数据
        /// </summary>
        /// <param name="dirty"></param>
        public void SaveManagedData(bool dirty)
        {
            foreach (var entry in this)
            {
                SaveExtension.Save(entry, dirty);
            }
        }

        public SaveDataPath Path { get; set; }
        #endregion

        /// <summary>
        /// Linear scan that returns the first entry with a matching Id, or null.
        /// </summary>
        public T Find(int id)
        {
            foreach (var entry in this)
            {
                if (entry.Id == id)
                {
                    return entry;
                }
            }

            return null;
        }

        public T Find(string id)
        {
            // Looks up by the string's hash code, so it only finds entries whose Id was made the
            // same way.
            return Find(id.GetHashCode());
        }
    }

    /// <summary>
    /// 集合对象的存储代理
    /// </summary>
    public abstract class ListSaveData<T> : SaveData<T> where T : ListSaveData<T>, new()
    {
        #region Collection

        private static ReactiveDataCollection<T> _collection;

        /// <summary>
        /// The first access creates the collection, fills it through DataHelper, sets its path and
        /// registers it with SaveSystem; later accesses return the same object.
        /// </summary>
        public static ReactiveDataCollection<T> Collection
        {
            get
            {
                if (_collection != null)
                {
                    return _collection;
                }

                _collection = new ReactiveDataCollection<T>();
                DataHelper.LoadCollectionData(_collection);
                _collection.Path = SaveTypes.Find<T>().attribute.path;
                ClassSingleton<SaveSystem>.instance.RegisterManaged(_collection);
                return _collection;
            }
        }

        public static T Find(int id)
        {
            return Collection.Find(id);
        }

        public static T Add(T entry)
        {
            // Only entries added here get OnCreate; entries loaded into the collection do not.
            entry.OnCreate();
            Collection.Add(entry);
            return entry;
        }

        #endregion

        public override void Dispose()
        {
            base.Dispose();
            if (_collection != null)
            {
                _collection.Remove((T)this);
                // When the last entry is disposed the static is cleared, so the next Collection
                // access builds, loads and registers a new collection.
                if (_collection.Count <= 0)
                {
                    _collection = null;
                }
            }
        }
    }


    /// <summary>
    /// 单例存储对象的代理
    /// </summary>
    public abstract class SingleSaveData<T> : SaveData<T>, IManagedData where T : SingleSaveData<T>, new()
    {
        private static T _data;
        public override int Id => 0;

        #region static instance

        /// <summary>
        /// The first access builds T and tries to fill it from storage. Only if that fails does it
        /// call OnCreate, so loaded data keeps its loaded state. It is then registered with
        /// SaveSystem.
        /// </summary>
        public static T Data
        {
            get
            {
                if (_data != null)
                {
                    return _data;
                }

                _data = new T();
                //从文件中读取加载数据
                if (!SaveExtension.LoadInto(_data))
                {
                    _data.OnCreate();
                }

                ClassSingleton<SaveSystem>.instance.RegisterManaged(_data);
                return _data;
            }
        }

        #endregion


        #region override

        public override void Dispose()
        {
            base.Dispose();
            // After Dispose the next Data access makes and loads a new instance.
            _data = null;
        }

        #endregion

        #region Save

        public void SaveManagedData(bool dirty)
        {
            // Nothing is saved while no instance is live.
            if (_data == null)
                return;
            SaveExtension.Save(_data, dirty);
        }

        #endregion

        public SaveDataPath Path => SaveTypes.Find<T>().attribute.path;
    }
}
