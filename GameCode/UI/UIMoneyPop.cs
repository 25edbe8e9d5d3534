/*
 * Spawns a pooled floating money label at a position. The first Pop loads the prefab through
 * Addressables and keeps it in a static field for later pops. The spawned label is coloured by
 * sign and formatted as currency. Clear empties that prefab's pool.
 */
using Core;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace GameCode.UI
{
	public class UIMoneyPop : MonoBehaviour
	{
		public TextMeshPro moneyText;

		public Color gainColor;

		public Color lostColor;

		private const string AssetPath = "Prefab/UI/Fx/money_pop";

		private static FxActor _prefab;

		public void SetMoneyNumber(float number)
		{
			// Pop never passes zero, so in practice a positive amount gets gainColor and a
			// negative one gets lostColor.
			moneyText.color = ((number > 0f) ? gainColor : lostColor);
			moneyText.text = UITool.ToCurrencyString(number);
		}

		public static async void Pop(float number, Vector2 pos)
		{
			if (number == 0f)
			{
				return;
			}
			if (_prefab == null)
			{
				GameObject asset = await Addressables.LoadAssetAsync<GameObject>(AssetPath).Task;
				if (asset == null)
				{
					Dbg.Error("UIMoneyPop prefab missing");
					return;
				}
				_prefab = asset.GetComponent<FxActor>();
			}
			ActorEngine instance = ClassSingleton<ActorEngine>.instance;
			FxActor fxActor = _prefab;
			Vector3 pos2 = pos;
			instance.PoolSpawnActor(fxActor, pos2, Quaternion.identity).GetComponent<UIMoneyPop>().SetMoneyNumber(number);
		}

		public static void Clear()
		{
			if (_prefab != null)
			{
				ClassSingleton<ActorEngine>.instance.ClearPool(_prefab);
			}
		}
	}
}
