/*
 * Builds the string keys used to load assets: prefab, config, audio and scene paths made from a
 * folder prefix and a name, and "Atlas[sprite]" keys for sprites inside atlases. Each method only
 * joins its arguments, and nothing checks that the asset exists. PlayerItemIcon(PlayerItem) is the
 * only method that reads config tables; it picks a lookup by item type and then hands the found
 * name to the string overloads.
 */
using Config;
using Core;

namespace GameCode
{
    public static class AssetHelper
    {
        /// <summary>
        /// The key embeds mapId twice and puts vol before col, although col is the earlier
        /// parameter; mapId 3, roomId 2, number 5, col 4 and vol 1 give "JigsawAtlas3[3_2-5_1-4]".
        /// </summary>
        public static string JigsawImage(ConfigJigsaw.Data config, int col, int vol)
        {
            var mapId = config.mapId.ToString();
            return "JigsawAtlas" + mapId + 
                   "[" + mapId + "_" + config.roomId + "-" + config.number + "_" + vol + "-" + col + "]";
        }

        /// <summary>
        /// The audio and config keys carry a project folder and a file extension, unlike the prefab
        /// keys below.
        /// </summary>
        public static string AudioFile(string name)
        {
            return "Assets/Arts/Audio/" + name + ".mp3";
        }

        /// <summary>
        /// Manager items use the operator config's path as an operator icon. Every other type goes
        /// through the bag item table, by id for Baggage and by type otherwise. A missing config
        /// yields null through ?., which concatenates as empty, so the result is
        /// "UIAtlas[Op_Icon_]" or "UIAtlas[PItem_]" rather than an exception.
        /// </summary>
        public static string PlayerItemIcon(PlayerItem item)
        {
            if (item.type == PlayerItemType.Manager)
            {
                var postConfig = ConfigSource<ConfigOperator, ConfigOperator.Data>.FindOfId(item.id);
                return OperatorIcon(postConfig?.path);
            }

            return item.type == PlayerItemType.Baggage
                ? PlayerItemIcon(ConfigSource<ConfigBagItem, ConfigBagItem.Data>.FindOfId(item.id)?.res)
                : PlayerItemIcon(ConfigBagItem.FindOfType(item.type)?.res);
        }

        public static string Pet(string path)
        {
            return "PetAtlas" + "[" + path + "]";
        }
        
        public static string PetFood(string path)
        {
            return "UIAtlas" + "[PFood_" + path + "]";
        }
        public static string ConfigFile(string configName)
        {
            return "Assets/Configs/" + configName + ".asset";
        }

        /// <summary>
        /// No separator is added, so "A" gives "Scenes/HotelA".
        /// </summary>
        public static string HotelScene(string hotel)
        {
            return "Scenes/Hotel" + hotel;
        }

        public static string GuideFile(string name)
        {
            return "Guide/"+ name;
        }

        public static string FxPrefab(string name)
        {
            return "Prefab/Fx/" + name;
        }

        public static string ToyPrefab(string name)
        {
            return "Prefab/Toy/" + name;
        }

        public static string OperatorIcon(string id)
        {
            return "UIAtlas[Op_Icon_" + id + "]";
        }
        
        public static string HotelIcon(int hotelId)
        {
            return "UIAtlas[Hotel_Icon_" + hotelId + "]";
        }
        
        public static string ToyIcon(string name)
        {
            return "ToyAtlas[" + name + "]";
        }
        public static string UIAtlas(string name)
        {
            return "UIAtlas[" + name + "]";
        }
        
        /// <summary>
        /// The enum is concatenated through its member name, not its number, whereas RoomIcon and
        /// EmployeeIcon cast to int.
        /// </summary>
        public static string OpStatsIcon(OpStatsType type)
        {
            return "UIAtlas[OpStats_" + type + "]";
        }

        public static string PlayerItemIcon(string name)
        {
            return "UIAtlas[PItem_" + name + "]";
        }

        public static string RoomItemIcon(int type)
        {
            return "UIAtlas[Item_Icon_" + type + "]";
        }
        
        public static string StoreGemsIcon(int id)
        {
            return "UIAtlas[SGems_" + id + "]";
        }
        
        /// <summary>
        /// Passing false appends "b" after the numeric room type, so a type with value 2 gives
        /// "UIAtlas[Room_Icon_2b]".
        /// </summary>
        public static string RoomIcon(RoomType type, bool color = true)
        {
            string s = color ? "" : "b"; 
            return "UIAtlas[Room_Icon_" + (int)type + s +"]";
        }
        
        /// <summary>
        /// Levels 2 and below, including zero and negatives, reuse the coloured guest room icon.
        /// Higher levels use a fixed 1 plus the level, so level 5 gives "UIAtlas[Room_Icon_1_5]".
        /// </summary>
        public static string GuestRoomIcon(int level = 1)
        {
            if (level <= 2)
            {
                return RoomIcon(RoomType.GuestRoom);
            }
            
            int ri = 1, gl = level;
            return "UIAtlas[Room_Icon_" + ri + "_"+ gl +"]";
        }
        
        public static string RoomTimeIcon(RoomType type)
        {
            return "UIAtlas[Time_Icon_" + (int)type + "]";
        }
        
        public static string EmployeeIcon(JobType type)
        {
            return "UIAtlas[Employee_Icon_" + (int)type + "]";
        }
        
        /// <summary>
        /// "Bed" at level 2 gives "Prefab/Room/Item/Bed_lv2"; RoomItemPrefabFull takes a path that
        /// already includes any suffix.
        /// </summary>
        public static string RoomItemPrefab(string path, int level)
        {
            return "Prefab/Room/Item/" + path + "_lv" + level;
        }

        public static string RoomItemPrefabFull(string path)
        {
            return "Prefab/Room/Item/" + path;
        }
        
        public static string OperatorModel(string id)
        {
            return "Prefab/Operator/Model/" + id;
        }

        public static string OperatorTexture(string id)
        {
            return "Texture/Operator/" + id;
        }
        
        public static string GuestModel1Prefab(string name)
        {
            return "Prefab/Guest/Model1/" + name;
        }

        public static string GuestModel2Prefab(string name)
        {
            return "Prefab/Guest/Model2/" + name;
        }
        
        public static string GuestRootPrefab()
        {
            return "Prefab/Guest/root";
        }
        
        public static string WorkerModel(string name)
        {
            return "Prefab/Worker/Model/" + name;
        }


        public static string CarModelPrefab(string name)
        {
            return "Prefab/Car/" + name;
        }

        public static string WorkerModelPrefab(string path)
        {
            return "Prefab/Worker/" + path;
        }
        
        
        public static string UIController(string name)
        {
            return "Prefab/UI/Controller/" + name;
        }
    }
}
