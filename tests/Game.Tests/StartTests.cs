/*
 * Tests the start. TestGame.Start runs the program's startup on a fresh folder up to the save
 * data, and the first test checks the default hotel, its config, the two managers and the player
 * and hotel files written under Save/Local. The last test checks that an asset address whose load
 * failed can be loaded when asked for again.
 */
using System.IO;
using Config;
using Core;
using GameCode;
using GameCode.Data;
using GameCode.UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void Job01_the_start_loads_configs_systems_and_writes_a_new_player_and_hotel()
        {
            using var game = TestGame.Start();
            Assert.Equal(1001, HotelData.HotelId);
            Assert.NotNull(ConfigHotel.FindOfId(1001));
            Assert.NotNull(Singleton<UIManager>.instance);
            Assert.NotNull(Singleton<HotelManager>.instance);
            var save = Path.Combine(game.SaveFolder, "Save", "Local");
            Assert.True(File.Exists(Path.Combine(save, "PlayerData.json")));
            Assert.True(File.Exists(Path.Combine(save, "Hotel_1001", "HotelData.json")));
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(save, "Hotel_1001", "RoomData")));
        }

        [Fact]
        public void Job01_the_game_runs_on_through_the_map_start()
        {
            // Passing needs only that Start returns: Load throws InvalidOperationException if the
            // game is not running within its limit.
            using var game = TestGame.Start(run: true);
        }

        [Fact]
        public void Job01_an_address_whose_load_failed_loads_when_it_is_asked_for_again()
        {
            using var game = TestGame.Start();
            var loaded = 0;
            ClassSingleton<AssetManager>.instance.GetAsync<GameObject>("InGameCamera", _ => loaded++);
            game.Frames(2); // not in the repository: the load fails
            Prefabs.Serve("InGameCamera", Player.CreatePrefab("InGameCamera"));
            ClassSingleton<AssetManager>.instance.GetAsync<GameObject>("InGameCamera", _ => loaded++);
            game.Frames(2);
            // One callback, from the second request only: the failed load called nothing and did
            // not stop the later load.
            Assert.Equal(1, loaded);
        }
    }
}
