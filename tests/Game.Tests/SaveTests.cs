/*
 * Tests the save layer by starting the program through TestGame on a save folder, changing hotel
 * or player data, and then causing a save with a pause, a focus loss or a hotel switch. Each
 * result is read back in one of two ways: by a second start on the same folder, or by loading or
 * parsing the files under Save. The tests separate a whole save, made on a pause while the hotel
 * runs, from a quick save, which writes only the entries marked dirty. A pause before the game
 * runs writes nothing. The last test checks which members reach the JSON.
 */
using System.IO;
using System.Linq;
using Config;
using GameCode;
using GameCode.Data;
using Newtonsoft.Json.Linq;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 2, saving and reloading progress, and the rules of the save layer (GameCode/Data/Save*.cs).</summary>
    public class SaveTests
    {
        [Fact]
        public void Job02_what_is_done_before_a_pause_is_there_at_the_next_start()
        {
            // Declared outside the first using block so that the values read in the first process
            // survive its Dispose and can be compared in the second.
            string folder;
            double coins;
            int clock;
            using (var game = TestGame.Start(run: true))
            {
                folder = game.SaveFolder;
                HotelData.Data.BuildNewRoom(1003); // the room is written at once, the coins only marked dirty
                PlayerData.Data.AddGems(7);
                coins = HotelData.Data.GetCoin;
                // With a step of 1 per frame, the 100 frames move game time on, so the clock check
                // after the restart shows that the time was saved and not started again.
                Player.FrameStep = 1;
                game.Frames(100);
                clock = TimeSystem.seconds;
                // The pause makes the whole save; the end of the using block then disposes, which
                // destroys HotelData and PlayerData in memory, so the second start must read
                // everything from disk.
                Player.SendApplicationPause(true);
            }

            using (TestGame.Start(folder))
            {
                Assert.Equal(coins, HotelData.Data.GetCoin);
                Assert.Equal(7u, PlayerData.Data.GetGems);
                Assert.True(HotelData.Data.IsRoomUnlocked(1003));
                // The room list keeps one entry per configured room: building 1003 unlocks it
                // without adding to the count.
                Assert.Equal(ConfigHotel.FindOfId(1001).rooms.Count, HotelData.Data.AllRooms.Count());
                Assert.Equal(clock, TimeSystem.seconds);
            }
        }

        [Fact]
        public void Save_a_hotel_switch_saves_the_hotel_left_and_each_hotel_keeps_its_own_data()
        {
            using var game = TestGame.Start(run: true);
            // save: false leaves the 500 only in memory, so only the switch's own save can put it
            // on disk.
            HotelData.Data.AddMoney(500, save: false);

            // LoadMapScene, which the test start leaves out, keeps the scene's handle: it tells the switch that there
            // is a hotel to tear down.
            game.KeepHotelScene();
            game.Game.StartHotelRightNow(1002);
            // RunUntil steps the player loop, with 5000 as its limit, until the loaded data
            // belongs to 1002; the ?. lets the check run while HotelData.Data is null.
            Assert.True(Player.RunUntil(() => HotelData.Data?.hotelId == 1002, 5000));

            Assert.Equal(ConfigHotel.FindOfId(1002).money, HotelData.Data.GetCoin);
            Assert.Equal(ConfigHotel.FindOfId(1002).rooms.Count, HotelData.Data.AllRooms.Count());
            // 2000 written at the start, as the next test shows, plus the unsaved 500 gives 2500;
            // only a save made by the switch can leave that in hotel 1001's data.
            Assert.Equal(2500, HotelData.GetMoneyOfHotel(1001));
        }

        [Fact]
        public void Save_soon_after_a_whole_save_only_the_entries_marked_dirty_are_written()
        {
            using var game = TestGame.Start(run: true);
            var save = SaveSystem.instance;
            Player.SendApplicationPause(true); // a whole save
            var untouched = HotelData.Data.AllRooms.First();
            // A room file deleted after the whole save would come back if the next save rewrote
            // everything, so its absence shows that only dirty entries were written.
            save.DeleteFile(untouched.SaveFile);
            HotelData.Data.SetStars(3, save: false);
            save.SaveEnable = false; // as while a guide runs
            // Gems added while saving is off must still reach the file at the next quick save.
            PlayerData.Data.AddGems(5);
            save.SaveEnable = true;

            Player.SendApplicationFocus(false); // within 10 s of the whole save: the dirty entries only
            Assert.False(save.ExistFile(untouched.SaveFile));
            Assert.Equal(3, save.LoadFile<HotelData>(HotelData.Data.SaveFile).stars.Value);
            Assert.Equal(5u, save.LoadFile<PlayerGems>(PlayerData.Data.Gems.SaveFile).gems);
        }

        [Fact]
        public void Save_a_pause_before_the_hotel_runs_saves_nothing()
        {
            using var game = TestGame.Start();
            HotelData.Data.AddMoney(500, save: false);
            Player.SendApplicationPause(true);
            // The file still holds the 2000 written at the start: the 500 added without saving
            // never reached disk.
            Assert.Equal(2000, SaveSystem.instance.LoadFile<HotelCoin>(HotelCoin.Data.SaveFile).coin);
        }

        [Fact]
        public void Save_members_marked_ES3NonSerializable_are_not_in_the_file()
        {
            using var game = TestGame.Start();
            // Reads an entry's JSON straight from the test's folder, so the check covers the keys
            // that were written and not a loaded object.
            JObject File(string saveFile) => JObject.Parse(System.IO.File.ReadAllText(Path.Combine(game.SaveFolder, "Save", saveFile + ".json")));
            var hotel = File(HotelData.Data.SaveFile);
            // A key that must be present is checked next to the absent ones, so an empty or
            // unreadable file cannot pass.
            Assert.True(hotel.ContainsKey(nameof(HotelData.hotelId)));
            Assert.False(hotel.ContainsKey(nameof(HotelData.guestTraffic)));
            Assert.False(hotel.ContainsKey(nameof(HotelData.offlineData)));
            var player = File(PlayerData.Data.SaveFile);
            Assert.True(player.ContainsKey(nameof(PlayerData.brokenTimes)));
            Assert.False(player.ContainsKey(nameof(PlayerData.Operators)));
        }
    }
}
