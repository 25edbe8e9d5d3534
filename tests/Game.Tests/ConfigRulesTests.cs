/*
 * Checks the game's config rules against the loaded tables: parsing player items, scaling prices,
 * weighted random picks, lookups by id and hotel, and reading numbers and dates on a device of
 * another culture. Tests that need the tables start a TestGame in a using block, so its world is
 * disposed before the next test.
 */
using System;
using System.Globalization;
using Config;
using Xunit;

namespace Game.Tests
{
    public class ConfigRulesTests
    {
        [Fact]
        public void PlayerItem_parses_one_item_or_a_wrapped_array_and_refuses_bad_json()
        {
            var item = PlayerItem.Parse("{\"type\":1,\"num\":250,\"id\":0}");
            Assert.Equal((PlayerItemType)1, item.type);
            Assert.Equal(250f, item.num);

            var items = PlayerItem.ParseArray("{\"items\":[{\"type\":2,\"num\":5},{\"type\":1,\"num\":100}]}");
            Assert.Equal(2, items.Length);
            Assert.Equal(100f, items[1].num);
            // An object with no items array parses to an empty array, and broken JSON gives null
            // rather than throwing.
            Assert.Empty(PlayerItem.ParseArray("{}"));
            Assert.Null(PlayerItem.Parse("{not json"));
        }

        [Fact]
        public void AmountX_scales_a_price_item_once()
        {
            var coins = new PlayerItem { type = PlayerItemType.Coin, num = 10 };
            coins.AmountX(3);
            // The second AmountX leaves 30, not 90, so an item is scaled only once, while its Copy
            // can be scaled again: 30 × 2 = 60.
            coins.AmountX(3);
            Assert.Equal(30f, coins.num);
            var copy = coins.Copy();
            copy.AmountX(2);
            Assert.Equal(60f, copy.num);
        }

        [Fact]
        public void RandomWeight_picks_in_proportion_to_the_weights()
        {
            // The fixed seed makes the draws repeatable. With weights 1 and 3, the second entry is
            // expected in 3/4 of 2000 draws, which is 1500, and the range allows 150 either way.
            World.Start(seed: 7);
            var weights = new[] { new MinMaxWeight { weight = 1, min = 1, max = 1 }, new MinMaxWeight { weight = 3, min = 2, max = 2 } };
            var second = 0;
            for (var i = 0; i < 2000; i++)
            {
                if (ConfigSource<ConfigGame.Data>.RandomWeight(weights).min == 2) second++;
            }
            Assert.InRange(second, 1350, 1650);
        }

        [Fact]
        public void Config_lookups_go_through_the_loaded_tables_of_the_current_hotel()
        {
            using var game = TestGame.Start();
            Assert.Equal(101002, ConfigItem.FindNextLevel(101001).id);
            Assert.Null(ConfigItem.FindNextLevel(101003));
            Assert.Null(ConfigItem.FindOfId(999999, false));
            // Without the false argument, a missing id throws instead of returning null.
            Assert.Throws<System.NullReferenceException>(() => ConfigItem.FindOfId(999999));
            Assert.All(ConfigQuest.FindOfHotel(1001, QuestCategory.Main), q => Assert.Equal(QuestCategory.Main, q.category));
        }

        [Fact]
        public void Config_numbers_and_dates_read_the_same_on_a_device_of_another_locale()
        {
            using var game = TestGame.Start();
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // the point is a group separator there
                Assert.Equal(0.1f, ConfigVariable.GetPetIqOdds());
                CultureInfo.CurrentCulture = new CultureInfo("th-TH"); // a Buddhist-era calendar
                Assert.Equal(2, ConfigActivity.GetWeekOf(new DateTime(2024, 1, 21), 2001)); // two weeks past the base Sunday
            }
            finally
            {
                // Restores the culture even when an assertion fails, because the tests share one
                // process and run one after another.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
