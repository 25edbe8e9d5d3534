/*
 * Saveable, identifiable, disposable player data with a dirty flag, a save file name, and load and
 * save hooks.
 */
using System;
using Core;
using GameCode.Data;

namespace GameCode
{
    public interface ISavePlayerData : IData, IIdentity, IDisposable
    {
        bool IsDirty { get; set; }
        string SaveFile { get; }
        void OnBeforeSave();
        void OnLoad();
        void OnSave();
    }
}
