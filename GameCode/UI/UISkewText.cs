/*
 * Slants TextMeshPro glyphs by editing their mesh vertices in place. On enable it forces a mesh
 * rebuild, subscribes to the text-changed event and reapplies the shift whenever this component's
 * text changes, then unsubscribes on disable.
 */
using TMPro;
using UnityEngine;

namespace GameCode.UI
{
	[ExecuteInEditMode]
	public class UISkewText : MonoBehaviour
	{
		private TMP_Text _textComponent;

		[SerializeField]
		private float skewX;

		[SerializeField]
		private float skewY;

		private float _oldSkewX;

		private float _oldSkewY;

		private void Awake()
		{
			_textComponent = GetComponent<TMP_Text>();
		}

		private void OnEnable()
		{
			// Forcing the mesh update first fills textInfo, so the first pass has characters to
			// shift.
			_textComponent.ForceMeshUpdate();
			TMPro_EventManager.TEXT_CHANGED_EVENT.Add(OnTextChange);
			UpdateText();
		}

		private void OnTextChange(Object obj)
		{
			if (obj == _textComponent)
			{
				UpdateText();
			}
		}

		private void OnDisable()
		{
			TMPro_EventManager.TEXT_CHANGED_EVENT.Remove(OnTextChange);
		}

		private void UpdateText()
		{
			_oldSkewX = skewX;
			_oldSkewY = skewY;
			TMP_TextInfo textInfo = _textComponent.textInfo;
			int characterCount = textInfo.characterCount;
			if (characterCount == 0)
			{
				return;
			}
			for (int i = 0; i < characterCount; i++)
			{
				TMP_CharacterInfo tMP_CharacterInfo = textInfo.characterInfo[i];
				if (!tMP_CharacterInfo.isVisible)
				{
					continue;
				}
				int vertexIndex = tMP_CharacterInfo.vertexIndex;
				int materialReferenceIndex = tMP_CharacterInfo.materialReferenceIndex;
				Vector3[] vertices = textInfo.meshInfo[materialReferenceIndex].vertices;
				// Vertices 0 and 3 of each quad, the bottom corners in TextMeshPro's order, are
				// translated by skewX along x, and the identity matrix leaves vertices 1 and 2 in
				// place; with skewX 5, a corner at (10, 0) moves to (15, 0).
				Matrix4x4 matrix4x = Matrix4x4.TRS(new Vector3(skewX, 0f, 0f), Quaternion.identity, Vector3.one);
				Matrix4x4 matrix4x2 = Matrix4x4.TRS(new Vector3(0f, 0f, 0f), Quaternion.identity, Vector3.one);
				vertices[vertexIndex] = matrix4x.MultiplyPoint3x4(vertices[vertexIndex]);
				vertices[vertexIndex + 1] = matrix4x2.MultiplyPoint3x4(vertices[vertexIndex + 1]);
				vertices[vertexIndex + 2] = matrix4x2.MultiplyPoint3x4(vertices[vertexIndex + 2]);
				vertices[vertexIndex + 3] = matrix4x.MultiplyPoint3x4(vertices[vertexIndex + 3]);
			}
			_textComponent.UpdateVertexData();
		}
	}
}
