/*
 * Disposable data that can be saved with a dirty flag, under a SaveDataPath.
 */
using System;
namespace GameCode
{
    public interface IManagedData : IDisposable
    {
        void SaveManagedData(bool dirty);
        
        SaveDataPath Path { get; }

    }
}
