/*
 * Defines eight directions in a 2D plane as shared Data records holding the enum value, a unit
 * vector and a name. Ordered tables support lookup by index, and extension methods map an enum
 * value to its record, its vector, its opposite or its mirror. The index lookups log and clamp
 * out-of-range indices instead of throwing. PosDir pairs a position with a direction and uses Neg
 * to step backwards.
 */
using System;
using Core;
using UnityEngine;

namespace GameCode
{
    public static class Direction
    {
        /// <summary>
        /// The enum order (Up = 0 through RightDown = 7) differs from every table order below, so
        /// enum values are not table indices.
        /// </summary>
        public enum Type: byte
        {
            Up,
            Down,
            Left,
            Right,
            LeftUp,
            LeftDown,
            RightUp,
            RightDown,
        }
        
        public class Data
        {
            public Type type; 
            public Vector2 vector;
            public string name;
        }
        
        /// <summary>
        /// Static initializers run in textual order. The diagonals below read these cardinal
        /// records, so moving them above the cardinals would read null and throw in the type
        /// initializer.
        /// </summary>
        public static readonly Data Left = new Data {type = Type.Left, vector = new Vector2(-1, 0).normalized, name = "Left"};
        public static readonly Data Right = new Data {type = Type.Right, vector = new Vector2(1, 0).normalized, name ="Right"};
        public static readonly Data Up = new Data {type = Type.Up, vector = new Vector2(0, 1).normalized, name ="Up"};
        public static readonly Data Down = new Data {type = Type.Down, vector = new Vector2(0, -1).normalized, name="Down"};
        /// <summary>
        /// Diagonals are normalized sums, so LeftUp is (-1,0) + (0,1) = (-1,1), which gives about
        /// (-0.7071, 0.7071).
        /// </summary>
        public static readonly Data LeftUp = new Data {type = Type.LeftUp, vector = (Direction.Left.vector + Direction.Up.vector).normalized, name="LeftUp"};
        public static readonly Data LeftDown = new Data {type = Type.LeftDown, vector = (Direction.Left.vector + Direction.Down.vector).normalized, name="LeftDown"};
        public static readonly Data RightUp = new Data {type = Type.RightUp, vector = (Direction.Right.vector + Direction.Up.vector).normalized, name="RightUp"};
        public static readonly Data RightDown= new Data {type = Type.RightDown, vector = (Direction.Right.vector + Direction.Down.vector).normalized, name="RightDown"};
        //顺时针
        public static readonly Data[] C8 = {Up, RightUp, Right, RightDown, Down, LeftDown, Left, LeftUp};
        //逆时针
        public static readonly Data[] Ac8 = {Up, LeftUp, Left, LeftDown, Down, RightDown, Right, RightUp};
        //四边顺序
        public static readonly Data[] C4 = {RightUp, RightDown, LeftDown, LeftUp};
        /// <summary>
        /// Anticlockwise diagonals starting at LeftUp; this is the table used by the index-4
        /// lookups.
        /// </summary>
        public static readonly Data[] Ac4 = {LeftUp, LeftDown, RightDown, RightUp};
        
        /// <summary>
        /// Indexes the anticlockwise table: 0 is Up, 2 is Left, 4 is Down and 6 is Right. An index
        /// of 9 is logged and clamped to 7 (RightUp), and -1 becomes 0 (Up).
        /// </summary>
        public static Data FindIndexOf8(int index)
        {
            var length = Ac8.Length;
            if (index < 0 || index >= length)
            {
                Dbg.Error($"Direction8Error:{index}");
                index = Mathf.Clamp(index, 0, length - 1);
            }

            return Ac8[index];
        }
        /// <summary>
        /// Same index mapping and clamping as FindIndexOf8, returning only the name.
        /// </summary>
        public static string NameOfIndex8(int index)
        {
            var length = Ac8.Length;
            if (index < 0 || index >= length)
            {
                Dbg.Error($"Direction8Error:{index}");
                index = Mathf.Clamp(index, 0, length - 1);
            }

            return Ac8[index].name;
        }
        /// <summary>
        /// 0 is LeftUp, 1 LeftDown, 2 RightDown and 3 RightUp; out-of-range 5 is logged and becomes
        /// 3.
        /// </summary>
        public static Data FindIndexOf4(int index)
        {
            var length = Ac4.Length;
            if (index < 0 || index >= length)
            {
                Dbg.Error($"Direction4Error:{index}");
                index = Mathf.Clamp(index, 0, length - 1);
            }
            return Ac4[index];
        }

        public static string NameOfIndex4(int index)
        {
            var length = Ac4.Length;
            if (index < 0 || index >= length)
            {
                Dbg.Error($"Direction4Error:{index}");
                index = Mathf.Clamp(index, 0, length - 1);
            }
            return Ac4[index].name;
        }
        
        /// <summary>
        /// Returns the shared static record, so changing its fields changes it for every user. A
        /// byte value outside the eight members is logged and yields null.
        /// </summary>
        public static Data GetData(this Type type)
        {
            switch (type)
            {
                case Type.Up:
                    return Up;
                case Type.Down:
                    return Down;
                case Type.Left:
                    return Left;
                case Type.Right:
                    return Right;
                case Type.LeftDown:
                    return LeftDown;
                case Type.LeftUp:
                    return LeftUp;
                case Type.RightUp:
                    return RightUp;
                case Type.RightDown:
                    return RightDown;
                default:
                    Dbg.Error("DirectionError:" + type.ToString());
                    return null;
            }
        }
        
        /// <summary>
        /// An undefined enum value makes GetData return null, and this line then throws
        /// NullReferenceException.
        /// </summary>
        public static Vector2 ToVector2(this Type type)
        {

            return GetData(type).vector;
        }


        /// <summary>
        /// Reverses both axes, for example LeftDown becomes RightUp. Undefined values fall back to
        /// Up.
        /// </summary>
        public static Type Neg(this Type type)
        {
            switch (type)
            {
                case Type.Up:
                    return Type.Down;
                case Type.Down:
                    return Type.Up;
                case Type.Left:
                    return Type.Right;
                case Type.Right:
                    return Type.Left;
                case Type.LeftDown:
                    return Type.RightUp;
                case Type.LeftUp:
                    return Type.RightDown;
                case Type.RightUp:
                    return Type.LeftDown;
                case Type.RightDown:
                    return Type.LeftUp;
                default:
                    return Type.Up;
            }
        }
        
        /// <summary>
        /// Cardinals map to their opposite as in Neg, while diagonals keep their vertical half and
        /// swap left with right, for example LeftDown becomes RightDown.
        /// </summary>
        public static Type Mirror(this Type type)
        {
            switch (type)
            {
                case Type.Up:
                    return Type.Down;
                case Type.Down:
                    return Type.Up;
                case Type.Left:
                    return Type.Right;
                case Type.Right:
                    return Type.Left;
                case Type.LeftDown:
                    return Type.RightDown;
                case Type.LeftUp:
                    return Type.RightUp;
                case Type.RightUp:
                    return Type.LeftUp;
                case Type.RightDown:
                    return Type.LeftDown;
                default:
                    return Type.Up;
            }
        }
    }

    [Serializable]
    public struct PosDir
    {
        public Vector2 position;
        public Direction.Type direction;

        /// <summary>
        /// Moves against the facing and keeps the facing unchanged: (0,0) facing Right with dist 2
        /// gives (-2,0), and facing RightUp with dist 1 gives about (-0.7071, -0.7071).
        /// </summary>
        public PosDir Back(float dist)
        {
            return new PosDir
            {
                position = position + Direction.ToVector2(direction.Neg()) * dist,
                direction = direction,
            };
        }
    }
}
