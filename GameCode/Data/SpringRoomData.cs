/*
 * Overrides room income so daily stats are guests in the hotel times ticket plus service income
 * times loops per day, with no employee cap; the ticket part here is multiplied by EmployeeCount
 * and skips the coin booster.
 */
using Config;
using System;
using UniRx;

namespace GameCode.Data {
    [ES3Serializable]
    [Serializable]
    public class SpringRoomData : RoomData {
        public override float CalcStatsIncome() {
            int inCount = HotelData.Guest.InCount;
            float totalTicketIncome = CalcTicketIncome() + CalcServiceIncome();
            float loopPerDay = TotalOpenTime() / ConfigGame.Config.guestLoopTime;

            return inCount * totalTicketIncome * loopPerDay;
        }

        public override float CalcTicketIncome() {
            float totalTicketIncome = 0;
            totalTicketIncome += CalcItemsGain(GainType.TicketMoney);

            totalTicketIncome += Config.tickets;
            return totalTicketIncome * EmployeeCount;
        }
    }
}
