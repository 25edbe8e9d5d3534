/*
 * Extends a room with a rentable power bonus: while the rent is active, a configured extra amount
 * is added to the room's power supply. The rent's duration is re-read from config on both create
 * and load, and each time a change handler asks the hotel to recalculate its power status.
 */
using System;
using Config;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing.MiniJSON;

namespace GameCode.Data {
    [ES3Serializable]
    [Serializable]
    public class PowerRoomData : RoomData {
        [ES3Serializable]
        public RentData powerRent = new RentData();
        
        /// <summary>
        /// Static, so it reflects the last loaded power room and is shared by all instances.
        /// </summary>
        public static bool rentalReturned;
        public override void OnCreate() {
            base.OnCreate();
            powerRent.SetMinute(global::Config.ConfigVariable.GetVideoRentPowerTime());
            powerRent.OnChange.Subscribe(data => {
                HotelData.Data.RecalculatePowerStatus();
            });
        }

        public override void OnLoad() {
            base.OnLoad();

            powerRent.SetMinute(global::Config.ConfigVariable.GetVideoRentPowerTime());
            // When powerRent.OnLoad returns true the room is marked dirty so the new rent state is
            // written on the next save.
            rentalReturned = powerRent.OnLoad();
            if (rentalReturned) {
                IsDirty = true;
            }
            powerRent.OnChange.Subscribe(data => {
                HotelData.Data.RecalculatePowerStatus();
            });
        }
        
        public override void Dispose() {
            base.Dispose();
            powerRent.OnDispose();
        }

        #region ------------------ Rent

        public void RentPower() {
            powerRent.Rent();
            // Renting saves at once, whereas ReturnPower only marks the room dirty.
            this.Save(true);
        }
        
        public void ReturnPower() {
            if (powerRent.NeedReturn()) {
                IsDirty = true;
                powerRent.Return();
            }
        }

        public bool PowerInRent() {
            return powerRent.InRent();
        }

        public bool PowerInRent(out float time) {
            return powerRent.InRent(out time);
        }

        public bool PowerRentable => powerRent.Rentable;

        private float PowerByRent() {
            return PowerInRent() ? global::Config.ConfigVariable.GetVideoRentPower() : 0;
        }
        public override float CalcPowerSupply() {
            return base.CalcPowerSupply() + PowerByRent();
        }
        #endregion
    }
}
