using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Coffee.UIEffects;
using Config;
using Core;
using GameCode;
using GameCode.Data;
using GameCode.UI;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>Jobs 19-23: jigsaw, pets, toys, operators and their school.</summary>
    public class CollectionTests
    {
        // ---- the screens' prefabs as the real ones are built (the placeholders leave these parts blank) ----

        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);

        /// <summary>
        /// The prefab that UIManager instantiates for the screen T, given what the real one has: its name, a canvas
        /// with a scaler, a state helper, one toggle per page.
        /// </summary>
        private static T Screen<T>(string page = null, params string[] pages) where T : UIController
        {
            // The prefab gets a Canvas, a CanvasScaler and a UIStateHelper; the page toggles below
            // go onto this same object.
            var ui = Prefabs.Screen<T>(typeof(Canvas), typeof(CanvasScaler), typeof(UIStateHelper));
            // Field reads the named instance field by reflection, public or private. A null page
            // name skips the toggles entirely.
            var toggles = page == null ? null : Field<UITogglePage>(ui, page);
            // Toggles are made only when the page has none, so a page whose toggles are already
            // set keeps them. For ("page", "Operator", "Pet") this gives two ToggleInfo entries:
            // "Operator", the default, and "Pet". Each has a Toggle on a child of the screen named
            // after its page.
            if (toggles != null && toggles.toggles.Length == 0)
                toggles.toggles = pages.Select((p, i) => new UITogglePage.ToggleInfo { name = p, isDefault = i == 0, toggle = Add<Toggle>(ui.gameObject, p) }).ToArray();
            return ui;
        }

        /// <summary>The T at the path under the root (the root itself for an empty path), made where missing.</summary>
        private static T Add<T>(GameObject root, string path = "") where T : Component
        {
            // The walk starts at the root. Splitting with RemoveEmptyEntries turns "" into no
            // steps, so the root itself takes the part. "Bar/Num" finds or makes "Bar", then "Num"
            // under it.
            var t = root.transform;
            foreach (var name in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                // Find with a plain name looks only among the direct children of t. A missing step
                // is made as a new child of that name.
                var next = t.Find(name);
                if (next == null) next = Prefabs.Child(t, name).transform;
                t = next;
            }
            // The component T is taken from, or added to, the last object of the path.
            return Prefabs.Part<T>(t.gameObject);
        }

        /// <summary>Puts a part that the code shows and hides with its parent (SetParentActive) into its own box.</summary>
        private static void Boxed(Component part)
        {
            var t = part.transform;
            // A part counts as boxed once its parent is named after it plus "Box", so a second
            // call does nothing. A part "Label" under "Slot" moves under a new child "LabelBox" of
            // "Slot". Passing false to SetParent keeps its local position.
            if (t.parent.name == t.name + "Box") return;
            t.SetParent(Prefabs.Child(t.parent, t.name + "Box").transform, false);
        }

        /// <summary>A list item as the real list's template: the placeholder of T with what the code looks up on it.</summary>
        private static GameObject Item<T>(params Type[] parts) where T : Component => Prefabs.Parts(Prefabs.Placeholder<T>().gameObject, parts);

        /// <summary>A pet identified and taught by operator 1 (Ada), as its page leaves it: it plans its first trip.</summary>
        private static PetData ReadyPet()
        {
            // Each step is followed by its completion, so no game time has to pass.
            var pet = PetData.Add(1);
            pet.StartIdentify();
            pet.IdentifyComplete();
            // Operator 1 is added before StartOpenMind names it as the pet's teacher.
            PlayerData.Data.AddNewOperator(1);
            pet.StartOpenMind(1);
            pet.MindOpenComplete();
            return pet;
        }

        /// <summary>Lets game time pass in one frame (the timers read the server clock, which runs with it).</summary>
        private static void Later(TestGame game, float minutes)
        {
            // FrameStep is the game time one frame advances, in seconds. Later(game, 121) makes a
            // single frame of 7260 s.
            Player.FrameStep = minutes * 60;
            game.Frames(1);
            // The default step of 1/60 s comes back, so the frames after this one are ordinary.
            Player.FrameStep = 1 / 60f;
        }

        [Fact]
        public void A_pet_waiting_for_its_trip_leaves_at_the_next_start_once_the_wait_passed_while_away()
        {
            string folder;
            int id;
            // The first game is disposed at the end of this block, before its save file is edited.
            using (var first = TestGame.Start(run: true))
            {
                folder = first.SaveFolder;
                id = ReadyPet().Id;
                // Pausing writes the save that the restart below reads.
                Player.SendApplicationPause(true);
            }
            // The saved clock of hotel 1001, under the first game's save folder.
            var file = Path.Combine(folder, "Save", "Local", "Hotel_1001", "HotelTime.json");
            var time = JObject.Parse(File.ReadAllText(file));
            // Three hours in ticks (108,000,000,000) are taken off the stored real time. The
            // restart therefore finds three hours passed while away, longer than the pet's wait
            // for its trip.
            time["realTime"] = (long)time["realTime"] - TimeSpan.FromHours(3).Ticks;
            File.WriteAllText(file, time.ToString());
            // The second game starts on the same folder, with TimeTests.BuildParking as its built
            // hook.
            using var game = TestGame.Start(folder, run: true, built: TimeTests.BuildParking);
            Assert.True(PetData.Find(id).InJourney);
        }

        [Fact]
        public void A_pet_plans_its_next_trip_only_once_home_and_recovers_there_after_a_restart()
        {
            string folder;
            int id;
            using (var first = TestGame.Start(run: true))
            {
                folder = first.SaveFolder;
                var pet = ReadyPet();
                id = pet.Id;
                // The first 121 minutes cover the wait before the trip; the extra minute lets the
                // trip begin.
                Later(first, 121);
                Later(first, 1);
                Assert.True(pet.InJourney);
                // time1 reads 0 once the pet is on its way.
                Assert.Equal(0L, pet.time1);
                // Two more hours bring the pet home with no stamina left, because its bowl is
                // empty.
                Later(first, 120);
                Assert.Equal((false, 0f), (pet.InJourney, pet.stamina));
                Player.SendApplicationPause(true);
            }
            using var game = TestGame.Start(folder, run: true, built: TimeTests.BuildParking);
            // Ten minutes at home, after the restart, are enough to raise the stamina above 0.
            Later(game, 10);
            Assert.True(PetData.Find(id).stamina > 0);
        }

        // ---- job 19: jigsaw ----

        [Fact]
        public void Job19_a_pet_home_from_its_journey_brings_a_piece_that_the_jigsaw_screen_shows()
        {
            using var game = TestGame.Start(run: true);
            var pet = ReadyPet();
            // Food 30001 goes into the bowl before the trip, so the pet eats it as soon as it is
            // home.
            pet.AddFood(30001);
            // The trip starts within two hours and drains the stamina on the way; at home the pet eats from its bowl.
            Later(game, 120);
            Later(game, 120);
            Assert.False(pet.InJourney);
            // The stamina equals exactly the food's effectValue, since the trip drained it to 0
            // first.
            Assert.Equal(ConfigBagItem.FindOfId(30001).effectValue, pet.stamina);
            Assert.False(pet.HasFood);
            // Single picks the one jigsaw of map 1001 that holds exactly one piece, and throws if
            // there is none or more than one.
            var config = ConfigJigsaw.FindOfMap(1001).Single(c => JigsawData.Count(c.id) == 1);

            var screen = Screen<UIJigsaw>("page", "Collecting", "Collected");
            // The card list copies its cards from this template.
            screen.cardView.itemTemplate = Item<UIJigsawCard>();
            // The card's preview and the overview image draw through pools whose prefabs need a
            // UIEffect.
            Add<UIEffect>(Prefabs.Placeholder<UIJigsawCard>().preview.pool.prefab.gameObject);
            Add<UIEffect>(screen.overviewImage.pool.prefab.gameObject);
            UIController<UIJigsaw>.OpenUI();
            game.Frames(1);
            var jigsaw = UIController<UIJigsaw>.Instance;
            // After one frame, the card list holds two items.
            Assert.Equal(2u, jigsaw.cardView.numItems);
            // Clicking the card of the jigsaw that got the piece fills the overview.
            jigsaw.cardView.GetComponentsInChildren<UIJigsawCard>().Single(c => c.preview.config == config).OnClickCard();
            // The overview text reads as the name followed by "(pieces/total)", here one piece.
            Assert.Equal(config.name + "(1/" + config.TotalPieceCount + ")", jigsaw.overviewText.text);
        }

        [Fact]
        public void Pieces_fill_each_jigsaw_of_the_hotel_once_then_collecting_stops()
        {
            using var game = TestGame.Start(run: true);
            var configs = ConfigJigsaw.FindOfMap(1001);
            var total = configs.Sum(c => c.TotalPieceCount);
            // The loop collects once more than all the hotel's pieces together. With two jigsaws
            // of 9 pieces that is 19 calls, and each jigsaw ends at 9, so the extra call adds
            // nothing.
            for (var i = 0; i <= total; i++) JigsawData.CollectInMap(1001);
            Assert.All(configs, c => Assert.True(JigsawData.Max(c.id)));
            Assert.All(configs, c => Assert.Equal(c.TotalPieceCount, JigsawData.Count(c.id)));
            // No piece lands in a jigsaw of map 1002.
            Assert.Equal(0, JigsawData.Count(ConfigJigsaw.FindOfMap(1002)[0].id));
        }

        // ---- job 20: pets ----

        /// <summary>The pet bag's prefab with the parts of the pet page that the code finds by name.</summary>
        private static UIOperator PetScreen()
        {
            // The bag opens on two pages, "Operator" (the default) and "Pet".
            var screen = Screen<UIOperator>("page", "Operator", "Pet");
            var page = screen.petDetail;
            // Each of the three stat rows gets a bar with its number and an intro button, found
            // under these names.
            foreach (var stats in new[] { page.cohesion, page.pure, page.iq })
            {
                Add<SlicedFilledImage>(stats.gameObject, "Bar");
                Add<TextMeshProUGUI>(stats.gameObject, "Bar/Num");
                Add<Button>(stats.gameObject, "Intro");
            }
            // The identify, training and deploy buttons each get a "Time" and a "Start" text.
            foreach (var button in new[] { page.identifyButton, page.trainingButton, page.deployButton })
            {
                Add<Text>(button.button.gameObject, "Time");
                Add<Text>(button.button.gameObject, "Start");
            }
            Add<Image>(page.feedButton.gameObject, "Food");
            // The operator name and the slot's owner label are shown and hidden with their
            // parents, so each gets a box of its own.
            Boxed(page.operatorName);
            Boxed(Prefabs.Placeholder<UIPetSlot>().ownerLabel);
            // The pages are hidden until the list opens one.
            page.gameObject.SetActive(false);
            screen.detailPage.gameObject.SetActive(false);
            // The private list fields are read by reflection; the operator slots also need a state
            // helper.
            Field<ScrollView>(screen, "petScroll").itemTemplate = Item<UIPetSlot>(typeof(Button));
            Field<ScrollView>(screen, "operatorScroll").itemTemplate = Item<UIOperatorSlot>(typeof(Button), typeof(UIStateHelper));
            // The confirmation screen's cost part needs a state helper and an "Amount" text.
            var message = Screen<UIMessage>();
            Add<UIStateHelper>(Field<GameObject>(message, "costAsset"));
            Add<TextMeshProUGUI>(Field<GameObject>(message, "costAsset"), "Amount");
            return screen;
        }

        /// <summary>Taps the operator's slot in the bag's list.</summary>
        internal static void Select(UIOperator bag, OperatorData operatorData) =>
            bag.GetComponentsInChildren<UIOperatorSlot>().Single(s => s.Od == operatorData).GetComponent<Button>().onClick.Invoke();

        [Fact]
        public void Job20_a_pet_is_adopted_identified_taught_trained_fed_and_released_on_its_page()
        {
            using var game = TestGame.Start(run: true);
            PetScreen();
            // 100 gems are enough for store item 10. The gems drop by exactly its price, cast to
            // uint.
            PlayerData.Data.AddGems(100);
            Assert.True(DataHelper.GemsBuy(ConfigStore.FindOfId(10)));
            Assert.Equal(100u - (uint)ConfigStore.FindOfId(10).price, PlayerData.Data.GetGems);
            Assert.True(PlayerData.Data.AddNewOperator(1));
            // The purchase gave exactly one pet; Single throws otherwise.
            var pet = PetData.Collection.Single();
            UIOperator.OpenPet();
            game.Frames(1);
            var bag = UIController<UIOperator>.Instance;
            // Tapping the only pet slot opens the pet's page.
            bag.GetComponentsInChildren<UIPetSlot>().Single().GetComponent<Button>().onClick.Invoke();
            var page = bag.petDetail;

            // The first press starts identifying; after 11 minutes the second press completes it.
            page.identifyButton.button.onClick.Invoke();
            Later(game, 11);
            page.identifyButton.button.onClick.Invoke();
            Assert.True(pet.Identified);

            // The training button first asks for a teacher. Operator 1 is picked, and after 31
            // minutes the second press finishes the teaching and gives the pet a skill.
            page.trainingButton.button.onClick.Invoke();
            Select(bag, PlayerData.Data.FindOperator(1));
            Later(game, 31);
            page.trainingButton.button.onClick.Invoke();
            Assert.True(pet.MindOpened);
            Assert.NotNull(pet.Skill);

            // A second round with the same operator raises the skill value by GetPetSkillUpValue
            // and adds cohesion.
            page.trainingButton.button.onClick.Invoke();
            Select(bag, PlayerData.Data.FindOperator(1));
            Later(game, 61);
            page.trainingButton.button.onClick.Invoke();
            Assert.Equal(ConfigVariable.GetPetSkillUpValue(), pet.skillValue1);
            Assert.True(pet.cohesion > 0);

            // With nothing in stock the press feeds nothing. With one item 30001, two presses
            // leave 30001 in the bowl and the stock at 0.
            page.feedButton.onClick.Invoke();
            Assert.False(pet.HasFood);
            PlayerData.Data.AddItem(30001, 1);
            page.feedButton.onClick.Invoke();
            page.feedButton.onClick.Invoke();
            Assert.Equal(30001, pet.foodId);
            Assert.Equal(0, PlayerData.Data.FindItem(30001).quantity.Value);

            // Sent to the room of its skill, the pet works there until it is released.
            Assert.True(Deployer.instance.DeployToRoom(pet, pet.Skill.scene));
            var gems = PlayerData.Data.GetGems;
            // For an identified pet, the identify button now releases it, after the confirmation
            // that the next frame opens.
            page.identifyButton.button.onClick.Invoke();
            game.Frames(1);
            UIController<UIMessage>.Instance.okButton.onClick.Invoke();
            Assert.Empty(PetData.Collection);
            // Releasing pays GetPetRelease(1) gems and frees the room.
            Assert.Equal(gems + ConfigVariable.GetPetRelease(1), PlayerData.Data.GetGems);
            Assert.Null(Deployer.instance.GetPetOfRoom(pet.Skill.scene));
        }

        [Fact]
        public void A_pet_bonds_only_with_its_own_operator_and_evolves_at_full_skill_and_cohesion()
        {
            using var game = TestGame.Start(run: true);
            var pet = ReadyPet();
            Assert.True(PlayerData.Data.AddNewOperator(2));
            // Training with operator 2 starts, but a second start is refused, and finishing at
            // once gives no cohesion.
            Assert.True(pet.StartTraining(2));
            Assert.False(pet.StartTraining(2));
            Assert.False(pet.CompleteTraining());
            Assert.Equal(0f, pet.cohesion);
            // Each round starts and completes with operator 1 in the same frame; && skips the
            // completion when the start is refused. Only the fourth round returns true.
            var evolved = Enumerable.Range(0, 4).Select(_ => pet.StartTraining(1) && pet.CompleteTraining()).ToArray();
            Assert.Equal(new[] { false, false, false, true }, evolved);
            // Evolving makes the pet id 2 at phase 2, with cohesion back to 0.
            Assert.Equal((2, 2, 0f), (pet.id, pet.phase, pet.cohesion));
        }

        [Fact]
        public void A_pet_deploys_once_identified_taught_and_not_cooling_down_from_its_last_recall()
        {
            using var game = TestGame.Start(run: true);
            var deployer = Deployer.instance;
            // A pet that has not been identified is refused.
            Assert.False(deployer.DeployToRoom(PetData.Add(1), 1001));
            var pet = ReadyPet();
            Assert.True(deployer.DeployToRoom(pet, 1001));
            Assert.Same(pet, deployer.GetPetOfRoom(1001));
            // A deployed pet cannot take a second room.
            Assert.False(deployer.DeployToRoom(pet, 2000));
            Assert.True(deployer.Recall(pet));
            // A second recall of the same pet fails.
            Assert.False(deployer.Recall(pet));
            Assert.Null(deployer.GetPetOfRoom(1001));
            // Right after a recall the pet is cooling down. One minute past GetDeployCooldownMin
            // it can be deployed again.
            Assert.False(deployer.DeployToRoom(pet, 1001));
            Later(game, ConfigVariable.GetDeployCooldownMin() + 1);
            Assert.True(deployer.DeployToRoom(pet, 1001));
        }

        // ---- job 21: toys ----

        /// <summary>The toy box's prefab with a slot template as the real list's: the buy button shows its price.</summary>
        private static UIToyBox ToyScreen()
        {
            var screen = Screen<UIToyBox>("page", "Bag", "Store");
            // A single slot template serves both lists. Its buy button shows the price through a
            // StateMaster, a "Price" state helper and a "Price/Amount" text.
            var slot = Item<UIToyBoxToySlot>(typeof(UIStateHelper)).GetComponent<UIToyBoxToySlot>();
            Add<StateMaster>(slot.buy.gameObject);
            Add<UIStateHelper>(slot.buy.gameObject, "Price");
            Add<TextMeshProUGUI>(slot.buy.gameObject, "Price/Amount");
            Field<ScrollView>(screen, "storeScroll").itemTemplate = slot.gameObject;
            Field<ScrollView>(screen, "bagScroll").itemTemplate = slot.gameObject;
            return screen;
        }

        [Fact]
        public void Job21_a_toy_bought_in_the_toy_box_is_placed_on_a_free_tile_of_the_map()
        {
            string folder;
            ConfigToy.Data pot;
            // The hotel scene's toy map, floor at cells (0, 0) and (1, 0), which the hotel's start puts on the map; a
            // player past the novice guide.
            using (var game = TestGame.Start(run: true, built: () =>
                   {
                       // The built hook runs before the hotel starts. Two floor cells of room 0
                       // are enough for two one-cell pots.
                       ToyMap((0, new Vector3Int(0, 0, 0)), (0, new Vector3Int(1, 0, 0)));
                       PlayerData.Data.SaveTutorial("Guide_Novice");
                   }))
            {
                folder = game.SaveFolder;
                pot = ConfigToy.FindOfId(1);
                ToyScreen();
                WorldTests.OpenMain(game);
                // The camera turns world points into the screen points of the drags.
                var camera = Prefabs.Camera().Camera;
                // The pot's resource path loads the one-tile toy prefab below.
                Prefabs.Serve(AssetHelper.ToyPrefab(pot.GetRes), ToyPrefab());
                // The toy placer gets a "Canvas" child, and its tile prefab a SpriteRenderer.
                Prefabs.Child(Prefabs.Placeholder<ToyPlacer>(), "Canvas", typeof(Canvas));
                Prefabs.Part<SpriteRenderer>(Prefabs.Placeholder<ToyPlacer>().tilePrefab);
                UIController<UIToyBox>.OpenUI();
                game.Frames(1);
                var box = UIController<UIToyBox>.Instance;
                box.OpenStorePage();
                var coins = HotelData.Data.GetCoin;
                box.FindSlot(pot).buy.onClick.Invoke();
                Assert.Equal(coins - pot.price, HotelData.Data.GetCoin);
                // Two pots now: the one in the bag from the start, plus the one just bought.
                Assert.Equal(2, PlayerData.Data.ToyCount(pot.id));
                Player.SendApplicationPause(true); // a whole save

                // The bag's slot brings the pot into the placer, a drag takes it to cell (1, 0), the placer's ok places it.
                box.OpenBagPage();
                box.FindBagSlot(pot).place.onClick.Invoke();
                // Two frames let the placer and the pot's preset appear.
                game.Frames(2);
                var toy = Object.FindObjectOfType<ToyPreset>();
                // World (1.5, 0.5) is the centre of cell (1, 0) for unit cells.
                toy.OnDrag(new PointerEventData(null) { position = camera.WorldToScreenPoint(new Vector3(1.5f, 0.5f)) });
                Object.FindObjectOfType<ToyPlacer>().ok.onClick.Invoke();
                Assert.Equal(1, PlayerData.Data.ToyCount(pot.id));
                // The placed pot weighs the path node under its cell with a penalty of 100.
                Assert.Equal(100u, AstarPath.active.data.gridGraph.GetNearest(new Vector3(1.5f, 0.5f)).node.Penalty);

                // A place that reaches the system as the next pot is dragged onto the taken cell keeps the pot in the bag.
                box.FindBagSlot(pot).place.onClick.Invoke();
                game.Frames(2);
                // Single picks the newly made preset, the one that is not the placed pot.
                var next = Object.FindObjectsOfType<ToyPreset>().Single(t => t != toy);
                next.OnDrag(new PointerEventData(null) { position = camera.WorldToScreenPoint(new Vector3(1.5f, 0.5f)) });
                Assert.False(ToySystem.instance.PlaceToy(next));
                Assert.Equal(1, PlayerData.Data.ToyCount(pot.id));
                // Cancelling the placer leaves the second pot in the bag.
                Object.FindObjectOfType<ToyPlacer>().no.onClick.Invoke();
                Player.SendApplicationFocus(false); // within 10 s of the whole save: the entries marked dirty only
            }
            // The restart reads what both saves wrote: the placed pot at (1.5, 0.5).
            using var again = TestGame.Start(folder);
            Assert.Equal(new Vector2(1.5f, 0.5f), HotelData.Data.toyPlaces.Single(p => p.toyId == pot.id).position);
        }

        private sealed class Floor : TileBase
        {
        }

        /// <summary>A toy map as the hotel scene holds one (a grid with a floor tilemap per room, 0 for outdoors), served where the hotel's start loads it, and its path graph.</summary>
        private static void ToyMap(params (int room, Vector3Int cell)[] floor)
        {
            // The hotel's start uses the active AstarPath for the path graph.
            new GameObject("Astar").AddComponent<AstarPath>();
            var go = Player.CreatePrefab("ToyMap", typeof(Grid));
            var map = go.AddComponent<ToyTilemap>();
            // One Floor tile instance fills every cell.
            var tile = ScriptableObject.CreateInstance<Floor>();
            // One tilemap child "Floor<room>" is made per room. ((0,(0,0,0)), (0,(1,0,0)),
            // (1003,(2,0,0))) gives "Floor0" with two cells and "Floor1003" with one.
            map.maps = floor.GroupBy(f => f.room).Select(room =>
            {
                var tiles = Prefabs.Child(map, "Floor" + room.Key, typeof(Tilemap)).GetComponent<Tilemap>();
                foreach (var f in room) tiles.SetTile(f.cell, tile);
                return new ToyTilemap.Data { roomId = room.Key, tilemap = tiles };
            }).ToList();
            // The map is served under "ToyMap" plus the current hotel id.
            Prefabs.Serve("ToyMap" + HotelData.HotelId, go);
        }

        /// <summary>A one-tile toy's prefab: its sprite and its preset.</summary>
        private static GameObject ToyPrefab()
        {
            var go = Player.CreatePrefab("Toy");
            // The sprite sits on a "Sprite" child; the preset is one cell wide and high.
            Prefabs.Child(go.transform, "Sprite", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>().sprite = new Sprite();
            go.AddComponent<ToyPreset>().size = Vector2Int.one;
            return go;
        }

        /// <summary>A toy of the player's stock made from its prefab at a point of the map.</summary>
        private static ToyPreset Toy(ToyData data, Vector2 at)
        {
            // Each call makes a fresh prefab and a fresh instance at the given point.
            var toy = Object.Instantiate(ToyPrefab(), at, Quaternion.identity).GetComponent<ToyPreset>();
            toy.ToyData = data;
            return toy;
        }

        [Fact]
        public void The_toy_box_refuses_a_toy_of_another_hotel_one_not_paid_for_and_one_over_its_limit_with_those_placed()
        {
            using var game = TestGame.Start(run: true);
            // The bench is sold in hotel 1002 only; the lamp costs gems, of which a new player has none.
            Assert.False(DataHelper.BuyToy(ConfigToy.FindOfId(3), 1));
            Assert.False(DataHelper.BuyToy(ConfigToy.FindOfId(2), 1));
            Assert.Equal(0, PlayerData.Data.ToyCount(2));
            // Three pots at most: one in the bag from the start, one on the map, one more bought.
            var pot = ConfigToy.FindOfId(1);
            // A pot with no position is placed on the map, so bag, map and the next purchase make
            // three.
            HotelData.Data.FindOrAddPlace(pot.id, null);
            Assert.True(DataHelper.BuyToy(pot, 1));
            var coins = HotelData.Data.GetCoin;
            // A fourth pot is refused without charging coins.
            Assert.False(DataHelper.BuyToy(pot, 1));
            Assert.Equal(2, PlayerData.Data.ToyCount(pot.id));
            Assert.Equal(coins, HotelData.Data.GetCoin);
        }

        [Fact]
        public void A_toy_goes_only_where_its_cells_have_a_built_floor_and_no_other_toy()
        {
            // Free floor at cells (0, 0) and (1, 0); (2, 0) is the floor of room 1003, not built yet.
            using var game = TestGame.Start(run: true, built: () => ToyMap((0, new Vector3Int(0, 0, 0)), (0, new Vector3Int(1, 0, 0)), (1003, new Vector3Int(2, 0, 0))));
            var pot = PlayerData.Data.FindToy(1);
            // (0.5, 0.5) is the free floor of cell (0, 0), so the first pot goes there.
            Assert.True(ToySystem.instance.PlaceToy(Toy(pot, new Vector2(0.5f, 0.5f))));
            // The same cell again is refused.
            Assert.False(ToySystem.instance.PlaceToy(Toy(pot, new Vector2(0.5f, 0.5f))));
            // (2.5, 0.5) lies on the floor of room 1003, which is not built, so it is refused;
            // (5.5, 0.5) has no floor at all.
            Assert.False(ToySystem.instance.PlaceToy(Toy(pot, new Vector2(2.5f, 0.5f))));
            Assert.False(ToySystem.instance.PlaceToy(Toy(pot, new Vector2(5.5f, 0.5f))));
            // Cell (1, 0) is still free, so two pots end up placed.
            Assert.True(ToySystem.instance.PlaceToy(Toy(pot, new Vector2(1.5f, 0.5f))));
            Assert.Equal(2, HotelData.Data.CountPlacedToy(pot.id));
        }

        // ---- job 22: operators ----

        /// <summary>The bag's prefab with the parts of the operator page that the code finds by name.</summary>
        internal static UIOperator OperatorScreen()
        {
            // The operator page is added to the pet screen's prefab, so the bag has both pages.
            var screen = PetScreen();
            var page = screen.detailPage;
            Add<UIStateHelper>(page.gameObject);
            Add<Text>(page.deployButton.gameObject, "Label");
            // "Skill1" to "Skill3" texts sit at this nested path of the page.
            for (var i = 1; i <= 3; i++) Add<Text>(page.gameObject, "Panel/Panel/Skills/Skill" + i);
            // The item usage part needs a selected item with a state helper and an "Fx" child,
            // plus a grid of stat buttons.
            var usage = Add<UIOperatorTrainItemUsage>(page.gameObject, "ItemUsage");
            usage.selectedItem = Add<Button>(usage.gameObject, "Item");
            Add<UIStateHelper>(usage.selectedItem.gameObject);
            Add<Transform>(usage.selectedItem.gameObject, "Fx");
            usage.statsButtonGrid = Add<Transform>(usage.gameObject, "Grid").gameObject;
            var chart = Add<UIStatsRadarChart>(page.gameObject, "Chart");
            Add<CanvasRenderer>(chart.gameObject, "radarMesh");
            // The private radarMaterial is set by reflection to a material with no shader.
            typeof(UIStatsRadarChart).GetField("radarMaterial", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(chart, new Material((Shader)null));
            // One button per stat, named after its OpStatsType.
            foreach (var stats in Enum.GetNames(typeof(OpStatsType))) Add<Button>(page.selector.list.gameObject, stats);
            return screen;
        }

        [Fact]
        public void Job22_an_operator_is_obtained_deployed_from_a_room_and_recalled()
        {
            using var game = TestGame.Start(run: true);
            OperatorScreen();
            Assert.True(PlayerData.Data.AddNewOperator(1));
            // An operator already owned is refused a second time.
            Assert.False(PlayerData.Data.AddNewOperator(1));
            var ada = PlayerData.Data.FindOperator(1);
            var room = HotelData.Data.FindRoomData(1001);
            // The income before deploying is the baseline for both checks below.
            var income = room.CalcServiceIncome();
            // The room's deploy button opens the bag to pick an operator for the room.
            UIOperator.OpenBag(bag => bag.AsDeploySelector(room.TypeId));
            game.Frames(1);
            var bag = UIController<UIOperator>.Instance;
            Select(bag, ada);
            bag.detailPage.deployButton.onClick.Invoke();
            Assert.Same(ada, Deployer.instance.GetDeployOfRoom(room.TypeId));
            Assert.True(room.CalcServiceIncome() > income);
            // Thirty frames pass before the bag is opened again.
            game.Frames(30);

            // Opened plainly, for an operator who is deployed, the deploy button recalls after a
            // confirmation. The room's income returns to the baseline.
            UIOperator.OpenBag();
            game.Frames(1);
            Select(bag, ada);
            bag.detailPage.deployButton.onClick.Invoke();
            game.Frames(1);
            UIController<UIMessage>.Instance.okButton.onClick.Invoke();
            Assert.Null(Deployer.instance.GetDeployOfRoom(room.TypeId));
            Assert.Equal(income, room.CalcServiceIncome());
        }

        [Fact]
        public void A_manager_works_hotel_wide_from_when_it_is_obtained()
        {
            using var game = TestGame.Start(run: true);
            // A new player has one double.
            Assert.Equal(1, PlayerData.Data.GetDoubles);
            Assert.True(PlayerData.Data.AddNewOperator(3));
            Assert.True(PlayerData.Data.AddNewOperator(4));
            // Obtaining operators 3 and 4 sets the doubles to DoubleData.times.
            Assert.Equal(PlayerData.Data.DoubleData.times, PlayerData.Data.GetDoubles);
            // Operator 4 holds the offline-time skill hotel-wide as soon as it is obtained.
            Assert.Same(PlayerData.Data.FindOperator(4), Deployer.instance.GetSkillOp(SkillType.AddOfflineTime));
        }

        [Fact]
        public void Every_stat_at_the_quality_cap_promotes_the_operator_and_raises_its_skills()
        {
            using var game = TestGame.Start(run: true);
            PlayerData.Data.AddNewOperator(1);
            var ada = PlayerData.Data.FindOperator(1);
            ada.AddStats(OpStatsType.Finance, 100);
            // 100 points of finance stop at the cap that GetOpQuality(1).AsInt(2) gives.
            Assert.Equal(ConfigVariable.GetOpQuality(1).AsInt(2), ada.finance);
            foreach (var stats in new[] { OpStatsType.Iq, OpStatsType.Efficiency, OpStatsType.Strategy, OpStatsType.Manage })
                ada.AddStats(stats, 100);
            // Only after all five stats reach the cap does the quality rise to 2.
            Assert.Equal(2, ada.quality);
            // The skill gains quality 2's bonus on top of its config value, compared to 4 decimal
            // places.
            Assert.Equal(ConfigOperator.FindOfId(1).skillValue1 + ConfigVariable.GetOpQuality(2).AsFloat(3), ada.skillValue1, 4);
        }

        // ---- job 23: school ----

        [Fact]
        public void Job23_a_school_slot_is_unlocked_with_gems_and_trains_an_operator_stat()
        {
            using var game = TestGame.Start(run: true);
            OperatorScreen();
            var school = Screen<UISchool>();
            // Each school slot made from the list's prefab needs a state helper.
            Prefabs.Part<UIStateHelper>(Field<UISchoolTrainSlotList>(school, "schoolTrainSlots").prefab.gameObject);
            Assert.True(PlayerData.Data.AddNewOperator(1));
            var ada = PlayerData.Data.FindOperator(1);
            PlayerData.Data.AddGems(60);
            UIManager.instance.OpenCtrl<UISchool>();
            game.Frames(1);
            // The school lists one slot per config row, in the table's order.
            UISchoolTrainSlot Slot(int id) => UIManager.instance.FindCtrl<UISchool>().GetComponentsInChildren<UISchoolTrainSlot>()[id - 1];

            // Unlocking slot 3 costs 50 of the 60 gems once the confirmation is accepted.
            Slot(3).OnClickUnlock();
            game.Frames(1);
            UIController<UIMessage>.Instance.okButton.onClick.Invoke();
            Assert.Equal(10u, PlayerData.Data.GetGems);
            // The new slot exists and holds no student.
            Assert.True(PlayerData.Data.School.FindOfId(3).IsEmpty);
            game.Frames(30);
            // With 10 gems, slot 4 opens no confirmation and stays locked.
            Slot(4).OnClickUnlock();
            game.Frames(1);
            Assert.False(UIController<UIMessage>.IsUIOpen);
            Assert.Null(PlayerData.Data.School.FindOfId(4));

            // Starting a training opens the bag. Picking Ada, pressing training and choosing
            // finance ask for a confirmation, after which she is the student of slot 1.
            Slot(1).OnClickStartTraining();
            game.Frames(1);
            var bag = UIController<UIOperator>.Instance;
            Select(bag, ada);
            bag.detailPage.trainingButton.onClick.Invoke();
            bag.detailPage.selector.SelectStats((int)OpStatsType.Finance);
            game.Frames(1);
            UIController<UIMessage>.Instance.okButton.onClick.Invoke();
            game.Frames(1);
            Assert.Same(PlayerData.Data.School.FindOfStudent(ada.id), PlayerData.Data.School.FindOfId(1));

            // Thirty minutes cover the 29.4-minute training, so finishing adds the slot's full
            // trainingImprove to finance.
            Later(game, 30);
            Slot(1).OnClickFinishOrStopTraining();
            game.Frames(1);
            UIController<UIMessage>.Instance.okButton.onClick.Invoke();
            Assert.Equal(ConfigOperator.FindOfId(1).finance + ConfigSchool.FindOfId(1).trainingImprove, ada.finance);
            Assert.True(PlayerData.Data.School.FindOfId(1).IsEmpty);
        }

        [Fact]
        public void The_school_takes_an_operator_once_and_only_into_a_free_slot_and_an_early_stop_gives_nothing()
        {
            using var game = TestGame.Start(run: true);
            foreach (var id in new[] { 1, 2, 3 }) PlayerData.Data.AddNewOperator(id);
            var school = PlayerData.Data.School;
            var ada = PlayerData.Data.FindOperator(1);
            // A student already in training is refused a second stat.
            Assert.True(school.Training(ada, OpStatsType.Finance));
            Assert.False(school.Training(ada, OpStatsType.Iq));
            Assert.True(school.Training(PlayerData.Data.FindOperator(2), OpStatsType.Iq));
            // Operator 3 is refused once operators 1 and 2 take the free slots.
            Assert.False(school.Training(PlayerData.Data.FindOperator(3), OpStatsType.Iq));
            // Stopping early leaves finance at its config value.
            Assert.True(school.StopTraining(school.FindOfStudent(ada.id)));
            Assert.Equal(ConfigOperator.FindOfId(1).finance, ada.finance);
            Assert.Null(school.FindOfStudent(ada.id));
            // A book adds to the gain of its own stat only.
            var slot = school.FindOfStudent(2);
            // Book 20002 adds 10 to the gain while the slot trains the book's stat; switched to
            // finance, the gain is the base trainingImprove.
            slot.itemId = 20002;
            Assert.Equal(slot.Config.trainingImprove + 10, slot.GetImprove());
            slot.stats = OpStatsType.Finance;
            Assert.Equal(slot.Config.trainingImprove, slot.GetImprove());
        }

        [Fact]
        public void Skipping_a_training_costs_gems_for_the_share_of_time_left_and_is_refused_without_them()
        {
            using var game = TestGame.Start(run: true);
            OperatorScreen();
            PlayerData.Data.AddNewOperator(1);
            var ada = PlayerData.Data.FindOperator(1);
            Assert.True(PlayerData.Data.School.Training(ada, OpStatsType.Finance));
            // Ada's training lasts 29.4 minutes; half of it left costs half of the 10 gems, rounded up.
            Later(game, 15);
            UIOperator.OpenBag();
            game.Frames(1);
            var bag = UIController<UIOperator>.Instance;
            Select(bag, ada);
            // With 4 gems the skip is refused before any confirmation opens.
            PlayerData.Data.AddGems(4);
            bag.detailPage.trainingButton.onClick.Invoke();
            game.Frames(1);
            Assert.False(UIController<UIMessage>.IsUIOpen);
            // At exactly 5 gems the confirmed skip spends them all and ends the training with its
            // full gain.
            PlayerData.Data.AddGems(1);
            bag.detailPage.trainingButton.onClick.Invoke();
            game.Frames(1);
            UIController<UIMessage>.Instance.okButton.onClick.Invoke();
            Assert.Equal(0u, PlayerData.Data.GetGems);
            Assert.Equal(ConfigOperator.FindOfId(1).finance + ConfigSchool.FindOfId(1).trainingImprove, ada.finance);
            Assert.Null(PlayerData.Data.School.FindOfStudent(ada.id));
        }
    }
}
