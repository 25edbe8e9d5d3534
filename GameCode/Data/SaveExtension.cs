using Core;

namespace GameCode
{
    /// <summary>
    /// Save, load and delete of one entry, in the file its SaveFile names.
    /// </summary>
    public static class SaveExtension
    {
        /// <summary>
        /// Writes the entry when force is set or the entry is dirty; an entry that is neither is
        /// not rewritten. OnBeforeSave runs before the write and OnSave, which clears the dirty
        /// flag, after it. While saving is disabled the entry is only marked dirty, so that the
        /// next save after it is enabled again writes it.
        /// </summary>
        public static void Save(this ISavePlayerData entry, bool force = true)
        {
            if (!force && !entry.IsDirty)
                return;

            var saveSystem = ClassSingleton<SaveSystem>.instance;
            if (!saveSystem.SaveEnable)
            {
                entry.IsDirty = true;
                return;
            }

            entry.OnBeforeSave();
            saveSystem.WriteFile(entry.SaveFile, entry);
            entry.OnSave();
        }

        /// <summary>
        /// Saves now when save is set, otherwise only marks the entry dirty for the next save of
        /// dirty data.
        /// </summary>
        public static void SaveOrDirty(this ISavePlayerData entry, bool save)
        {
            if (save)
            {
                entry.Save(true);
            }
            else
            {
                entry.IsDirty = true;
            }
        }

        /// <summary>
        /// Writes the entry as it is: no dirty check and no OnBeforeSave/OnSave, so it stays as
        /// dirty as it was.
        /// </summary>
        public static void SaveRaw(this ISavePlayerData entry)
        {
            var saveSystem = ClassSingleton<SaveSystem>.instance;
            if (!saveSystem.SaveEnable)
            {
                entry.IsDirty = true;
                return;
            }

            saveSystem.WriteFile(entry.SaveFile, entry);
        }

        /// <summary>
        /// Fills the entry from its file and calls OnLoad. Returns false, leaving the entry as it
        /// is, when there is no file.
        /// </summary>
        public static bool LoadInto(this ISavePlayerData entry)
        {
            if (!ClassSingleton<SaveSystem>.instance.ReadInto(entry.SaveFile, entry))
                return false;

            entry.OnLoad();
            return true;
        }

        public static void DeleteFile(ISavePlayerData entry)
        {
            ClassSingleton<SaveSystem>.instance.DeleteFile(entry.SaveFile);
        }
    }
}
