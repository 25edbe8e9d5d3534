/*
 * Holds manager rows with five stats, a weight factor for each stat, and up to three skills that
 * are referenced by id. Each skill slot is looked up from ConfigSkill on first access and kept in
 * a private field. An id of 0 marks an empty slot. HasSkill, Skills and GetSkill all read the
 * slots through the Skill1 to Skill3 properties, so the lookups and their caching happen in one
 * place.
 */
using Core;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Config
{
	/// <summary>
	/// 经理人
	/// </summary>
	[Config(split = false,localized = true,preload = false)]
	public class ConfigOperator : ConfigSource<ConfigOperator,ConfigOperator.Data>
	{
		/// <summary>
		/// 经理人
		/// </summary>
		[Serializable]
		public class Data : IConfigData
		{
			/// <summary>
			/// id
			/// </summary>
			[Header("id")]
			public int id;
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
			/// 类型
			/// </summary>
			[Header("类型")]
			public OperatorType type;
			[Header("资源")]
			public string path;

			/// <summary>
			/// 解锁类型
			/// </summary>
			[Header("解锁类型")]
			public OperatorUnlockType unlockType;
			/// <summary>
			/// 解锁条件
			/// </summary>
			[Header("解锁条件")]
			public string unlockCondition;
			
			/// <summary>
			/// 经理人属性
			/// </summary>
			[Header("金融")]
			public int finance;
			[Header("智商")]
			public int iq;
			[Header("效率")]
			public int efficiency;
			[Header("战略")]
			public int strategy;
			[Header("管理")]
			public int manage;


			/// <summary>
			/// 经理人属性系数
			/// </summary>
			[Header("金融系数")]
			public float financeFactor;
			[Header("智商系数")]
			public float iqFactor;
			[Header("效率系数")]
			public float efficiencyFactor;
			[Header("战略系数")]
			public float strategyFactor;
			[Header("管理系数")]
			public float manageFactor;

			/// <summary>
			/// 技能组
			/// </summary>
			[Header("技能Id1")]
			public int skillId1;
			[Header("技能值1")]
			public float skillValue1;
			[Header("技能Id2")]
			public int skillId2;
			[Header("技能值2")]
			public float skillValue2;
			[Header("技能Id3")]
			public int skillId3;
			[Header("技能值3")]
			public float skillValue3;
			/// <summary>
			/// 品质上限
			/// </summary>
			[Header("品质上限")]
			public int maxQuality;
			/// <summary>
			/// These NonSerialized fields keep the resolved skill rows out of serialized data, so a
			/// freshly loaded row resolves its skills again.
			/// </summary>
			[NonSerialized]
			private ConfigSkill.Data _skill1;
			[NonSerialized]
			private ConfigSkill.Data _skill2;
			[NonSerialized]
			private ConfigSkill.Data _skill3;


			public bool HasSkill1 => Skill1 != null;
			public bool HasSkill2 => Skill2 != null;
			public bool HasSkill3 => Skill3 != null;

			

			public bool HasSkill(SkillType skillType)
			{
				// An empty slot yields a null type, which never equals skillType, so an empty slot
				// never matches.
				return (Skill1?.type == skillType) || (Skill2?.type == skillType) || (Skill3?.type == skillType);
			}
			public ConfigSkill.Data Skill1
			{
				get
				{
					// Slot id 0 returns null before any lookup, so an empty slot is never searched
					// for.
					if (skillId1 == 0)
					{
						return null;
					}

					return this._skill1 ?? (this._skill1 = ConfigSkill.FindOfId(skillId1, true));
				}
			}
			public ConfigSkill.Data Skill2
			{
				get
				{
					if (skillId2 == 0)
					{
						return null;
					}
					
					return this._skill2 ?? (this._skill2 = ConfigSkill.FindOfId(skillId2));
				}
			}
			public ConfigSkill.Data Skill3
			{
				get
				{
					if (skillId3 == 0)
					{
						return null;
					}

					return this._skill3 ?? (this._skill3 = ConfigSkill.FindOfId(skillId3));
				}
			}

			public int GetId
			{
				get { return this.id; }
			}

			/// <summary>
			/// The iterator runs again on each enumeration. It yields slots 1 to 3 in order and
			/// skips the empty ones, so it yields between zero and three skills.
			/// </summary>
			public IEnumerable<ConfigSkill.Data> Skills
			{
				get
				{
					for (var i = 1; i <= 3; i++)
					{
						var skillData = GetSkill(i);
						if (skillData != null)
						{
							yield return skillData;
						}
					}
					yield break;
				}
			}

			/// <summary>
			/// Any index other than 1, 2 or 3 returns null.
			/// </summary>
			public ConfigSkill.Data GetSkill(int index)
			{
				if (index == 1)
				{
					return Skill1;
				}

				if (index == 2)
				{
					return Skill2;
				}

				if (index == 3)
				{
					return Skill3;
				}

				return null;
			}

			/// <summary>
			/// Maps each stat type to its factor field, and returns 0 for any other value.
			/// </summary>
			public float GetStatsFactor(OpStatsType statsType)
			{
				switch (statsType)
				{
					case OpStatsType.Finance:
						return financeFactor;
					case OpStatsType.Iq:
						return iqFactor;
					case OpStatsType.Efficiency:
						return efficiencyFactor;
					case OpStatsType.Strategy:
						return strategyFactor;
					case OpStatsType.Manage:
						return manageFactor;
				}

				return 0;
			}

		}
	}
	
}
