// Stand-in for Unity's LocalizedString (older API: GetLocalizedString() returns a handle) and the LocalizeStringEvent component.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Localization.Events;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        [SerializeField] private TableReference m_TableReference;
        [SerializeField] private TableEntryReference m_TableEntryReference;

        /// <summary>Raised when the table or the entry changes (LocalizeStringEvent refreshes on it).</summary>
        [NonSerialized] internal Action m_Changed;

        public TableReference TableReference
        {
            get => m_TableReference;
            set
            {
                m_TableReference = value;
                m_Changed?.Invoke();
            }
        }

        public TableEntryReference TableEntryReference
        {
            get => m_TableEntryReference;
            set
            {
                m_TableEntryReference = value;
                m_Changed?.Invoke();
            }
        }

        public AsyncOperationHandle<string> GetLocalizedString()
            => LocalizationSettings.StringDatabase.GetLocalizedStringAsync(m_TableReference, m_TableEntryReference);

        public override string ToString() => m_TableReference + "/" + m_TableEntryReference;
    }
}

namespace UnityEngine.Localization.Events
{
    /// <summary>The event that LocalizeStringEvent raises with each localized string.</summary>
    [Serializable]
    public class UnityEventString : UnityEvent<string>
    {
    }
}

namespace UnityEngine.Localization.Components
{
    /// <summary>While enabled, raises OnUpdateString with the localized string, again whenever the reference changes.</summary>
    public class LocalizeStringEvent : MonoBehaviour
    {
        [SerializeField] private LocalizedString m_StringReference = new LocalizedString();
        [SerializeField] private UnityEventString m_UpdateString = new UnityEventString();

        public LocalizedString StringReference
        {
            get => m_StringReference;
            set
            {
                if (isActiveAndEnabled && m_StringReference != null) m_StringReference.m_Changed -= RefreshString;
                m_StringReference = value;
                if (isActiveAndEnabled && m_StringReference != null)
                {
                    m_StringReference.m_Changed += RefreshString;
                    RefreshString();
                }
            }
        }

        public UnityEventString OnUpdateString
        {
            get => m_UpdateString;
            set => m_UpdateString = value;
        }

        public void RefreshString()
        {
            if (m_StringReference == null) return;
            var reference = m_StringReference;
            m_StringReference.GetLocalizedString().Completed += handle =>
            {
                if (this && isActiveAndEnabled && reference == m_StringReference && handle.Status == AsyncOperationStatus.Succeeded)
                {
                    m_UpdateString?.Invoke(handle.Result);
                }
            };
        }

        /// <summary>
        /// This stub refreshes only on enable and on a change of the reference, while Unity's
        /// component also refreshes when the selected locale changes.
        /// </summary>
        private void OnEnable()
        {
            if (m_StringReference == null) return;
            m_StringReference.m_Changed += RefreshString;
            RefreshString();
        }

        private void OnDisable()
        {
            if (m_StringReference != null) m_StringReference.m_Changed -= RefreshString;
        }
    }
}
