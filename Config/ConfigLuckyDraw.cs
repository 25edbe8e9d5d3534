using System;
using System.Linq;
using Core;
using UnityEngine;

namespace Config
{
	/// <summary>
	/// 幸运转盘的表格
	/// </summary>
	[Config(split = false, localized = true, preload = true)]
	public class ConfigLuckyDraw : ConfigSource<ConfigLuckyDraw, ConfigLuckyDraw.Data>
	{
		/// <summary>
		/// 转动盘上的物品
		/// </summary>
		public enum LuckyItem
		{
			/// <summary>
			/// 谢谢参与
			/// </summary>
			ThankYou = 1,
			/// <summary>
			/// 钻石
			/// </summary>
			Gems = 2,
			/// <summary>
			/// 金币
			/// </summary>
			Coin = 3,
			/// <summary>
			/// 现金券
			/// </summary>
			Cash = 4
		}

		public const int MaxStarLevel = 5;

		public static ConfigLuckyDraw.Data FindOfType(LuckyItem type)
		{
			// Returns the first entry with this item, or null if none exists.
			return FindAll().FirstOrDefault(data => data.item == type);
		}

		/// <summary>
		/// ThankYou and any unmapped value give 0, which means no player item.
		/// </summary>
		public static PlayerItemType Convert(LuckyItem item)
		{
			switch(item)
			{
				case LuckyItem.Cash: return PlayerItemType.Dollar;
				case LuckyItem.Coin: return PlayerItemType.Coin;
				case LuckyItem.Gems: return PlayerItemType.Gems;
			}

			return 0;
		}

		
		[Serializable]
		public class Data : IConfigData,IWeight
		{
			/// <summary>
			/// ID
			/// </summary>
			[Header("ID")]
			public int id;
			/// <summary>
			/// 梯度
			/// </summary>
			[Header("梯度")]
			public int tier;
			/// <summary>
			/// 权重
			/// </summary>
			[Header("权重")]
			public float weight;
			/// <summary>
			/// 物品类型
			/// </summary>
			[Header("物品类型")]
			public LuckyItem item;
			/// <summary>
			/// 数量
			/// </summary>
			[Header("数量")]
			public float quantity;
			public int GetId
			{
				get
				{
					return this.id;
				}
			}
			/// <summary>
			/// Weight is used for the weighted random pick. A weight of 0 means the entry is never
			/// chosen.
			/// </summary>
			public float GetWeight { get { return this.weight; } }
		}

		
		
	}



}
