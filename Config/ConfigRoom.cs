/*
 * Holds facility rows, each with up to three opening windows stored as separate open and close
 * fields. The index-based accessors map 0, 1 and 2 to those fields. An open time of -1 marks an
 * unused window, and it is also the value returned when nothing is found. GetFirstOpenTime and
 * GetLastCloseTime use HasTime to skip unused windows.
 */
using Core;
using System;
using UnityEngine;

namespace Config
{
	/// <summary>
	/// 设施
	/// </summary>
	[Config(split = true,localized = true,preload = false)]
	public class ConfigRoom :ConfigSource<ConfigRoom,ConfigRoom.Data>
	{
		[Serializable]
		public class Data : IConfigData
		{
			/// <summary>
			/// ID
			/// </summary>
			[Header("ID")]
			public int id;
			/// <summary>
			/// 设施类型
			/// </summary>
			[Header("房间类型")]
			public RoomType roomType;
			/// <summary>
			/// 设施等级
			/// </summary>
			[Header("房间等级")]
			public RoomLevel level;
			/// <summary>
			/// 名称
			/// </summary>
			[Header("名称")]
			public string name;
			/// <summary>
			/// 描述
			/// </summary>
			[Header("描述")]
			public string desc;
			/// <summary>
			/// 酒店id
			/// </summary>
			[Header("地图")]
			public int map;
			/// <summary>
			/// 工作岗位(0:无岗位需求,1:有岗位需求)
			/// </summary>
			[Header("职业类型")]
			public int job;


			/// <summary>
			/// 营业时间
			/// </summary>
			[Header("营业时间")]
			public int openTime;
			/// <summary>
			/// The default of -1 leaves the second and third windows unused unless the table fills
			/// them in.
			/// </summary>
			[Header("营业时间2")]
			public int openTime2 = -1;
			[Header("营业时间3")]
			public int openTime3 = -1;

			/// <summary>
			/// 打烊时间
			/// </summary>
			[Header("打烊时间")]
			public int closeTime;
			[Header("打烊时间2")]
			public int closeTime2 = -1;
			[Header("打烊时间3")]
			public int closeTime3 = -1;

			/// <summary>
			/// 容纳客流量
			/// </summary>
			[Header("人数")]
			public int size;
			/// <summary>
			/// 成本价格
			/// </summary>
			[Header("建造费用")]
			public float buildPrice;
			/// <summary>
			/// 基础电量
			/// </summary>
			[Header("基础电量")]
			public int power;
			/// <summary>
			/// 每小时基础收入
			/// </summary>
			[Header("基础费用")]
			public float gain;
			/// <summary>
			/// 消费时间
			/// </summary>
			[Header("基础时间")]
			public float time;

			/// <summary>
			/// 每张门票价格
			/// </summary>
			[Header("门票")]
			public float tickets;
			/// <summary>
			/// 每张门票停留时间
			/// </summary>
			[Header("门票时间")]
			public float ticketTime;
			/// <summary>
			/// 完工前多少小时工作
			/// </summary>
			[Header("上班提前量")]
			public int workShift;

			public int GetId => this.id;

			public bool NeedEmployee
			{
				get
				{
					return job != 0;
				}
			}


			/// <summary>
			/// Scans windows 0 to 2 and returns the open time of the first one that is set. For
			/// example, with openTime at -1 and openTime2 at 8, it returns 8. It returns -1 when no
			/// window is set.
			/// </summary>
			public int GetFirstOpenTime()
			{
				for (var i = 0; i < MaxTimeIndex; i++)
				{
					if (this.HasTime(i))
					{
						return this.GetOpenTime(i);
					}
				}

				return -1;
			}


			/// <summary>
			/// Scans windows 2 down to 0 and returns the close time of the last window that is set.
			/// With only windows 0 and 1 set, it returns closeTime2.
			/// </summary>
			public int GetLastCloseTime()
			{
				for (var i = MaxTimeIndex - 1; i >= 0; i--)
				{
					if (this.HasTime(i))
					{
						return this.GetCloseTime(i);
					}
				}

				return -1;
			}

			public int GetOpenTime(int index)
			{
				if (index == 0)
				{
					return this.openTime;
				}

				if (index == 1)
				{
					return this.openTime2;
				}

				if (index == 2)
				{
					return this.openTime3;
				}

				return -1;
			}

			public int GetCloseTime(int index)
			{
				if (index == 0)
				{
					return this.closeTime;
				}

				if (index == 1)
				{
					return this.closeTime2;
				}

				if (index == 2)
				{
					return this.closeTime3;
				}

				return -1;
			}

			public bool HasTime(int index)
			{
				// A window counts as present when its open time is set, whatever its close time
				// is.
				return this.GetOpenTime(index) != -1;
			}

			public bool HasOpen1 => this.openTime != -1;

			public bool HasOpen2 => this.openTime2 != -1;

			public bool HasOpen3 => this.openTime3 != -1;


			public override string ToString()
			{
				return string.Format("房间:{0},{1},{2}", this.id.ToString(), this.name, this.roomType);
			}
		}

		/// <summary>
		/// 营业时间段的数量（[openTime,closeTime]到[openTime3,closeTime3]）
		/// </summary>
		public const int MaxTimeIndex = 3;

		/// <summary>
		/// 没有时间线，固定时间
		/// </summary>
		public const int FakeTime = -1;

		/// <summary>
		/// Returns the first row in FindAll order with that room type, and throws if there is none.
		/// </summary>
		public static Data FindOfType(RoomType type)
		{
			foreach(Data data in FindAll())
			{
				if(data.roomType == type)
				{
					return data;
				}
			}

			throw new Exception(string.Format("{0} missing:{1}",typeof(ConfigRoom),type));
		}


	}

}
