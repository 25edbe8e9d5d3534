using Core;
using System.Collections.Generic;
using UnityEngine;

namespace Config
{
	/// <summary>
	/// 拼图
	/// </summary>
	[Config(split = false,localized = true,preload = false)]
	public class ConfigJigsaw : ConfigSource<ConfigJigsaw, ConfigJigsaw.Data>
	{
		[System.Serializable]
		public class Data : IConfigData
		{
			/// <summary>
			/// ID
			/// </summary>
			[Header("id")]
			public int id;
			/// <summary>
			/// 名称
			/// </summary>
			[Header("名称")]
			public string name;
			/// <summary>
			/// 地图ID
			/// </summary>
			[Header("地图id")]
			public int mapId;
			/// <summary>
			/// 房间Id
			/// </summary>
			[Header("房间id")]
			public int roomId;
			/// <summary>
			/// 拼图横向片数
			/// </summary>
			[Header("宽")]
			public int width;
			/// <summary>
			/// 拼图纵向片数
			/// </summary>
			[Header("高")]
			public int height;
			/// <summary>
			/// 碎片元素大小
			/// </summary>
			public Vector2 scale = new Vector2(1.5f,1.5f);
			/// <summary>
			/// 张数为1的时候解锁
			/// </summary>
			[Header("序号")]
			public int number;

			/// <summary>
			/// TotalPieceCount is width times height, so a 4 by 3 puzzle has 12 pieces.
			/// </summary>
			public int GetId => this.id;
			/// <summary>
			/// 拼图碎片总数
			/// </summary>
			public int TotalPieceCount => this.width * this.height;
		}


		/// <summary>
		/// 给定一个地图，返回所有配置的拼图
		/// </summary>
		/// <param name="mapId"></param>
		/// <returns></returns>
		public static List<Data> FindOfMap(int mapId)
		{
			// Builds a new list on every call, in table order. It is empty when the map has no
			// puzzles.
			var r = new List<Data>();
			foreach (var p in FindAll())
			{
				if (p.mapId == mapId)
				{
					r.Add(p);
				}
			}
			return r;
		}
	}
}
