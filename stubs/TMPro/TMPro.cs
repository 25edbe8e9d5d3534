// Stand-in for TextMeshPro (TMPro): text components that keep their text and, on a mesh update, lay out one quad (4 vertices) per character in textInfo.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = string.Empty;
        [NonSerialized] private TMP_TextInfo m_TextInfo;
        [NonSerialized] private bool m_MeshDirty = true;

        public virtual string text
        {
            get => m_text;
            set
            {
                value ??= string.Empty;
                if (m_text == value) return;
                m_text = value;
                m_MeshDirty = true;
                if (isActiveAndEnabled) ForceMeshUpdate();
            }
        }

        /// <summary>The layout of the last mesh update (made on first read).</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_TextInfo == null || m_MeshDirty) ForceMeshUpdate();
                return m_TextInfo;
            }
        }

        /// <summary>
        /// Lays the text out again: one character entry per character (rich-text tags take none), each with its
        /// 4 vertices in material 0, side by side on one line; then raises TEXT_CHANGED_EVENT.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            m_TextInfo ??= new TMP_TextInfo();
            m_TextInfo.Fill(m_text);
            m_MeshDirty = false;
            TMPro_EventManager.ON_TEXT_CHANGED(this);
        }

        /// <summary>Pushes the edited vertices to the mesh: nothing is drawn here.</summary>
        public void UpdateVertexData()
        {
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    /// <summary>The world-space text component (drawn by a MeshRenderer in Unity).</summary>
    public class TextMeshPro : TMP_Text
    {
    }

    /// <summary>The laid-out characters of a text and the vertices of their quads.</summary>
    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo(8) };

        internal void Fill(string text)
        {
            var characters = Regex.Replace(text ?? string.Empty, "<[^<>]*>", string.Empty);
            characterCount = characters.Length;
            if (characterInfo.Length < characterCount) characterInfo = new TMP_CharacterInfo[Math.Max(characterCount, characterInfo.Length * 2)];
            meshInfo[0] = new TMP_MeshInfo(Math.Max(characterCount, 8));
            const float height = 36f, width = height / 2f;
            for (var i = 0; i < characterCount; i++)
            {
                var vertexIndex = i * 4;
                characterInfo[i] = new TMP_CharacterInfo { materialReferenceIndex = 0, vertexIndex = vertexIndex, isVisible = !char.IsWhiteSpace(characters[i]) };
                var x = i * width;
                var vertices = meshInfo[0].vertices;
                vertices[vertexIndex] = new Vector3(x, 0, 0);
                vertices[vertexIndex + 1] = new Vector3(x, height, 0);
                vertices[vertexIndex + 2] = new Vector3(x + width, height, 0);
                vertices[vertexIndex + 3] = new Vector3(x + width, 0, 0);
            }
        }
    }

    public struct TMP_CharacterInfo
    {
        public int materialReferenceIndex;
        public int vertexIndex;
        public bool isVisible;
    }

    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;

        /// <summary>Room for size characters: 4 vertices each.</summary>
        public TMP_MeshInfo(int size)
        {
            vertices = new Vector3[size * 4];
        }
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public static class TMP_ResourceManager
    {
        private static readonly List<TMP_FontAsset> s_FontAssets = new List<TMP_FontAsset>();

        /// <summary>Makes a font asset known for fallback lookups.</summary>
        public static void AddFontAsset(TMP_FontAsset fontAsset)
        {
            if (fontAsset != null && !s_FontAssets.Contains(fontAsset)) s_FontAssets.Add(fontAsset);
        }
    }

    public class FastAction<A>
    {
        private readonly List<Action<A>> m_Delegates = new List<Action<A>>();

        public void Add(Action<A> rhs)
        {
            if (!m_Delegates.Contains(rhs)) m_Delegates.Add(rhs);
        }

        public void Remove(Action<A> rhs) => m_Delegates.Remove(rhs);

        internal void Call(A a)
        {
            foreach (var d in m_Delegates.ToArray()) d(a);
        }
    }

    public static class TMPro_EventManager
    {
        /// <summary>Raised with the text component after each of its mesh updates.</summary>
        public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();

        internal static void ON_TEXT_CHANGED(UnityEngine.Object obj) => TEXT_CHANGED_EVENT.Call(obj);
    }
}
