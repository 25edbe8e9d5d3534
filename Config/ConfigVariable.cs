/*
 * Holds a table of loosely typed rows, each with five string columns that are read by a 1-based
 * index as text, int or float. The class constants name row ids, and each static getter reads one
 * fixed column of one row through FindOfId. As a result, a missing row throws and an empty column
 * yields 0.
 */
using UnityEngine;

namespace Config
{
    [Config(split = false, localized = false, preload = false)]
    public class ConfigVariable : ConfigSource<ConfigVariable, ConfigVariable.Data>
    {
        [System.Serializable]
        public class Data : IConfigData
        {
            [Header("id")]
            public int id;
            [Header("data1")]
            public string data1;
            [Header("data2")]
            public string data2;
            [Header("data3")]
            public string data3;
            [Header("data4")]
            public string data4;
            [Header("data5")]
            public string data5;

            public int GetId
            {
                get { return id; }
            }

            /// <summary>
            /// The index is 1-based; any value outside 1 to 5 returns null.
            /// </summary>
            public string GetDataOfIndex(int index)
            {
                if (index == 1)
                {
                    return data1;
                }
                if (index == 2)
                {
                    return data2;
                }
                if (index == 3)
                {
                    return data3;
                }
                if (index == 4)
                {
                    return data4;
                }
                if (index == 5)
                {
                    return data5;
                }
                return null;
            }
            /// <summary>
            /// An empty or missing column reads as 0. Other text goes to int.Parse with the current
            /// culture, which throws if the text is not an integer.
            /// </summary>
            public int AsInt(int index)
            {
                var data = GetDataOfIndex(index);
                if (string.IsNullOrEmpty(data))
                {
                    return 0;
                }
                return int.Parse(data);
            }

            /// <summary>
            /// Parsed with the invariant culture, so a decimal point reads the same on every device locale.
            /// </summary>
            public float AsFloat(int index)
            {
                var data = GetDataOfIndex(index);
                if (string.IsNullOrEmpty(data))
                {
                    return 0;
                }
                return float.Parse(data, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// These are row ids in this table; the getters below choose the column within each row.
        /// </summary>
        public const int OfflineGemsProfit = 3;
        public const int DoubleTime = 4;

        /// <summary>
        /// Rows 5 through 11 hold one row per quality level, with level 1 at row 5.
        /// </summary>
        const int MaxOpQuality1 = 5;
        const int MaxOpQuality7 = 11;
        public const int SkipTrainingTimeGems = 12;
        const int DeployCooldown = 13;
        const int VideoX = 14;
        const int Pet = 15;
        const int PetSkill = 16;
        const int PetTime = 17;
        const int PetSkillValue = 18;
        const int PetRelease = 19;
        const int Charity = 20;
        const int LuckyDraw = 21;

        public static float MaxOfflineHours()
        {
            return FindOfId(OfflineGemsProfit).AsFloat(3);
        }

        /// <summary>
        /// Maps a level to row 4 + level, clamped to rows 5 to 11: level 1 gives row 5, level 0
        /// also gives row 5, and level 9 gives row 11.
        /// </summary>
        public static Data GetOpQuality(int level)
        {
            return FindOfId(Mathf.Clamp(MaxOpQuality1 + level - 1, MaxOpQuality1, MaxOpQuality7));
        }

        /// <summary>
        /// Returns the row after the level's own row, or null once that row reaches 11: level 7
        /// gives t = 11 and returns null, while level 3 gives row 8.
        /// </summary>
        public static Data NextQuality(int level)
        {
            var t = MaxOpQuality1 + level - 1;
            if (t >= MaxOpQuality7)
            {
                return null;
            }
            return FindOfId(MaxOpQuality1 + level);
        }

        public static int GetDeployCooldownMin()
        {
            return FindOfId(DeployCooldown).AsInt(1);
        }

        /// <summary>
        /// Row 14 feeds four getters, which read columns 1 to 4 in turn.
        /// </summary>
        public static int GetQuestVideoX()
        {
            return FindOfId(VideoX).AsInt(1);
        }

        public static int GetVideoRentPower()
        {
            return FindOfId(VideoX).AsInt(2);
        }

        public static float GetVideoRentPowerTime()
        {
            return FindOfId(VideoX).AsFloat(3);
        }

        public static float GetVideoRentItemTime()
        {
            return FindOfId(VideoX).AsFloat(4);
        }

        /// <summary>
        /// Row 15 holds the four pet odds in columns 1 to 4, in this order.
        /// </summary>
        public static float GetPetPureOdds()
        {
            return FindOfId(Pet).AsFloat(1);
        }

        public static float GetPetIqOdds()
        {
            return FindOfId(Pet).AsFloat(2);
        }

        public static float GetPetStaminaOdds()
        {
            return FindOfId(Pet).AsFloat(3);
        }

        public static float GetPetCohesionOdds()
        {
            return FindOfId(Pet).AsFloat(4);
        }

        /// <summary>
        /// Reads column 4 of row 16; GetPetSkillMax reads columns 1 to 3.
        /// </summary>
        public static float GetPetSkillUpValue()
        {
            return FindOfId(PetSkill).AsFloat(4);
        }

        /// <param name="index">1 2 3</param>
        public static float GetPetSkillMax(int index)
        {
            return FindOfId(PetSkill).AsFloat(index);
        }

        /// <summary>
        /// The value is stored as minutes and converted: a column value of 5 gives 300 seconds.
        /// </summary>
        public static int GetPetIdentSeconds()
        {
            return FindOfId(PetTime).AsInt(1) * 60;
        }

        public static int GetPetIqSeconds()
        {
            return FindOfId(PetTime).AsInt(2) * 60;
        }

        /// <summary>
        /// Column 3 holds minutes; GetPetTrainSeconds multiplies this value by 60.
        /// </summary>
        public static int GetPetTrainMinutes()
        {
            return FindOfId(PetTime).AsInt(3);
        }

        public static int GetPetTrainSeconds()
        {
            return GetPetTrainMinutes() * 60;
        }

        /// <summary>
        /// Column 4 is returned as stored, with no conversion.
        /// </summary>
        public static int GetPetSkipTrainTimeCost()
        {
            return FindOfId(PetTime).AsInt(4);
        }

        /// <summary>
        /// Row 18 holds one skill value in each of columns 1 to 3.
        /// </summary>
        public static float GetPetCoinBooster()
        {
            return FindOfId(PetSkillValue).AsFloat(1);
        }

        public static float GetPetServiceTimeReduce()
        {
            return FindOfId(PetSkillValue).AsFloat(2);
        }

        public static float GetPetSalaryReduce()
        {
            return FindOfId(PetSkillValue).AsFloat(3);
        }

        /// <summary>
        /// The index picks the column directly, from 1 to 5.
        /// </summary>
        public static float GetPetRelease(int index)
        {
            return FindOfId(PetRelease).AsFloat(index);
        }

        /// <summary>
        /// Row 20 holds a count in column 1 and a float coin value in column 2.
        /// </summary>
        public static int GetCharityTimes()
        {
            return FindOfId(Charity).AsInt(1);
        }

        public static float GetCharityCoin()
        {
            return FindOfId(Charity).AsFloat(2);
        }

        public static float GetLuckyDrawWithdraw()
        {
            return FindOfId(LuckyDraw).AsFloat(1);
        }

        /// <summary>
        /// Steps start at column 2: index 1 reads column 2 and index 4 reads column 5. Index 0
        /// reads column 1, the same value as GetLuckyDrawWithdraw.
        /// </summary>
        public static float GetLuckyDrawStep(int index)
        {
            return FindOfId(LuckyDraw).AsFloat(1 + index);
        }
    }
}
