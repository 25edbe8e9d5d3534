/*
 * Saved occupancy of a table, one record per occupied seat; the list is presized to the table's
 * seat count.
 */
using System.Collections.Generic;

namespace GameCode
{
    public class TableState
    {
        public readonly List<SeatState> seatStates;

        public TableState(int count)
        {
            seatStates = new List<SeatState>(count);
        }
    }
}
