/*
 * Records which pieces of each jigsaw puzzle are collected as a bit grid, with one uint per row
 * and one bit per column counted from the most significant end. The mask of a full row is computed
 * from the config width on create and load, and the puzzle is complete when every row reaches it.
 * CollectInMap picks a random incomplete puzzle of a map, creating its record on first use, and
 * sets one random missing piece. The file also has helpers that convert ints to and from binary
 * strings.
 */
using System;
using Config;
using Core;

namespace GameCode.Data
{
    [Serializable]
    [SaveData(path = SaveDataPath.Hotel, array = true)]
    [ES3Serializable]
    public class JigsawData : ListSaveData<JigsawData>
    {
        [ES3Serializable]
        public int id;

        //row:y
        //col:x
        [ES3Serializable]
        public uint[]    matrix;
        private ConfigJigsaw.Data _config;
        /// <summary>
        /// Full-row mask. It stays zero until Init runs, so IsMax relies on OnCreate or OnLoad
        /// having been called.
        /// </summary>
        private uint _rowMax;
        public ConfigJigsaw.Data Config
        {
            get { return _config ??= ConfigJigsaw.FindOfId(id); }
            set => _config = value;
        }
        public override int Id => id;

        public bool IsMax
        {
            get
            {
                // A row with any of its top width bits clear is smaller than the mask, so any
                // smaller value means a missing piece.
                foreach (var value in matrix)
                {
                    if (value < _rowMax)
                        return false;
                }

                return true;
            }
        }

        public static bool Max(int id)
        {
            var data = Find(id);
            if (data == null)
                return false;
            return data.IsMax;
        }

        public static void CollectInMap(int hotelId)
        {
            // Puzzles of the map are tried in random order. The first incomplete one gets a piece
            // and the loop stops, so each call adds at most one piece, and none if every puzzle is
            // complete.
            var pieces = global::Config.ConfigJigsaw.FindOfMap(hotelId).RandomSort();
            foreach (var piece in pieces)
            {
                var dataOfPiece = Find(piece.id);
                if(dataOfPiece != null && dataOfPiece.IsMax)
                    continue;
                
                // 单个拼图数据未创建
                if (dataOfPiece == null)
                {
                    dataOfPiece = new JigsawData() {id = piece.id};
                    Add(dataOfPiece);
                }
                
                // 收集随机一块这个拼图
                dataOfPiece.CollectRandomPiece();
                break;
            }
        }

        public static int Count(int id)
        {
            var data = Find(id);
            if (data == null)
                return 0;
            return data.CollectedCount;
        }

        private uint CalculateRowMax()
        {
            uint result = 0;
            // Example: width 3 sets bits 31, 30 and 29, giving 0xE0000000.
            for (var i = 1; i <= Config.width; ++i)
            {
                result |= 1u << (32 - i);
            }

            return result;
        }

        private int CountRow(uint value)
        {
            var count = 0;
            for (var i = 1; i <= Config.width; ++i)
            {
                if (TestValue(value, i))
                    ++count;
            }

            return count;
        }

        private void Init()
        {
            _rowMax = CalculateRowMax();
        }

        public override void OnCreate()
        {
            base.OnCreate();
            Init();
            // Width and height come from Config, so the id must already resolve here. A matrix
            // that is already present is kept, and otherwise one zeroed row is made per row of the
            // config height.
            if (matrix == null || matrix.Length == 0)
                matrix = new uint[Config.height];
        }

        public override void OnLoad()
        {
            base.OnLoad();
            Init();
        }

        /// <summary>
        /// Both arguments are 1-based: vol picks the row and col picks the bit.
        /// </summary>
        public bool HasPiece(int col, int vol)
        {
            var row = matrix[vol - 1];
            return TestValue(row, col);
        }

        public bool TestValue(uint value, int index)
        {
            var test = 1u << (32 - index);
            return (value & test) == test;
        }

        public void CollectRandomPiece()
        {
            var (col,vol) = FindRandomCoord();
            CollectOnePiece(col, vol);
        }

        private (int col, int vol) FindRandomCoord()
        {
            // Random.Range with ints excludes its upper bound, so after +1 rows run from 1 to
            // height and columns from 1 to width.
            var rowSign = UnityEngine.Random.Range(0, Config.height) + 1;
            var colSign = UnityEngine.Random.Range(0, Config.width) + 1;
            if (HasPiece(colSign, rowSign) == false)
                return (colSign, rowSign);

            // If the random cell is taken, four scans from it are tried in turn: toward smaller
            // columns and rows, toward larger ones, larger columns with smaller rows, then smaller
            // columns with larger rows. Together the scans cover the whole grid.
            for (var i = colSign; i > 0; --i)
            {
                for (var j = rowSign; j > 0; --j)
                {
                    if (HasPiece(i, j) == false)
                        return (i, j);
                }
            }

            for (var i = colSign; i <= Config.width; ++i)
            {
                for (var j = rowSign; j <= Config.height; ++j)
                {
                    if (HasPiece(i, j) == false)
                        return (i, j);
                }
            }

            for (var i = colSign; i <= Config.width; ++i)
            {
                for (var j = rowSign; j > 0; --j)
                {
                    if (HasPiece(i, j) == false)
                        return (i, j);
                }
            }

            for (var i = colSign; i > 0; --i)
            {
                for (var j = rowSign; j <= Config.height; ++j)
                {
                    if (HasPiece(i, j) == false)
                        return (i, j);
                }
            }

            // Reached only when every cell is taken. Setting (1,1) again then leaves the grid
            // unchanged, because the bit is ORed in.
            return (1, 1);
        }

        public void CollectOnePiece(int col, int vol)
        {
            var row = matrix[vol - 1];
            // Example: col 2 gives 1u << 30, which is 0x40000000.
            var test = 1u << (32 - col);
            row |= test;
            matrix[vol - 1] = row;
            IsDirty = true;
        }

        public int CollectedCount
        {
            get
            {
                var count = 0;
                foreach (var row in matrix)
                {
                    count += CountRow(row);
                }

                return count;
            }
        }
    }

    /// <summary>
    /// Converts ints to and from base-2 strings, padded on the left with zeros to the given length.
    /// </summary>
    public static class BinaryExt
    {
        public static string ToBinary(this int number, int bitsLength = 32) => 
            NumberToBinary(number, bitsLength);
        /// <summary>
        /// Negative numbers come out as 32-bit two's complement, so padding has no effect on them.
        /// </summary>
        public static string NumberToBinary(int number, int bitsLength = 32) =>
            Convert.ToString(number, 2).PadLeft(bitsLength, '0');
        public static int FromBinaryToInt(this string binary) => 
            BinaryToInt(binary);
        public static int BinaryToInt(string binary) => 
            Convert.ToInt32(binary, 2);
    }
}
