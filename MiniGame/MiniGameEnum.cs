/*
 * Defines game lifecycle states and ball states; values start at 1, so a default zero matches no
 * member.
 */
using Core;
using UniRx;

namespace MiniGame
{
    public enum GameState
    {
        GameStart = 1,
        GameRun = 2,
        GameEnd = 3,
        GameClose = 4
    }

    public enum BallState
    {
        Spawn = 1,
        Hang = 2,
        Move = 3,
        Fall = 4,
        Idle = 5,
        Merge = 6,
        Dead = 7,
        Blow = 8
    }
}
