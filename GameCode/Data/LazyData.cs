/*
 * Caches one object resolved from an integer id through a factory and fetches again only when the
 * cache is empty or holds a different Id. LazyDataDefault also maps a chosen default id to null
 * without calling the factory.
 */
using System;
using Core;

namespace GameCode.Data
{
    public class LazyData<T>where T : class, IIdentity
    {
        private T _data;
        private int _id;

        private readonly Func<int, T> _factory;

        public LazyData(Func<int, T> factory)
        {
            _factory = factory;
        }

        public LazyData(int id, Func<int, T> factory)
        {
            _id = id;
            _factory = factory;
        }

        /// <summary>
        /// Uses the id given at construction, which stays 0 for the factory-only constructor.
        /// </summary>
        public T Get()
        {
            return Get(_id);
        }
        
        public virtual T Get(int id)
        {
            // A factory that returns null leaves the cache empty, so the factory runs again on the
            // next call.
            if (_data == null || _data.Id != id)
            {
                _data = _factory(id);
            }
            return _data;
        }

        public void Clear()
        {
            _id = 0;
            _data = null;
        }
        
        public static implicit operator T(LazyData<T> value)
        {
            return value.Get();
        }
    }

    public class LazyDataDefault<T> : LazyData<T> where T : class, IIdentity
    {
        private readonly int _defaultId;
        public override T Get(int id)
        {
            if (id == _defaultId)
            {
                return null;
            }
            return base.Get(id);
        }

        public LazyDataDefault(Func<int, T> factory, int defaultId = 0) : base(factory)
        {
            _defaultId = defaultId;
        }

        public LazyDataDefault(int id, Func<int, T> factory, int defaultId = 0) : base(id, factory)
        {
            _defaultId = defaultId;
        }
    }
}
