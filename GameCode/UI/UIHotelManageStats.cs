/*
 * Fills the stats tab of the hotel management window. UpdateStatus writes the daily guest, service
 * and parking income, the salary and ad costs, their net balance and the guest room occupancy. The
 * two list methods recycle a shared item pool and show one entry per unlocked room of the chosen
 * kind, each marked Best, Normal or Loss from the room's stats. Awake initializes the pool, so it
 * must run before any listing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Config;
using Core;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI;

public class UIHotelManageStats : MonoBehaviour
{
	public Text guestRoomGain = null!;
	public Text serviceRoomGain = null!;
	public Text parkingRoomGain = null!;
	public Text guestRoomFullRate = null!;
	public Text salaryCost = null!;
	public Text adsCost = null!;
	public Text dailyAccounts = null!;
	
	public Toggle defaultToggle = null!;

	public Transform accountsIcon = null!;

	[Serializable]
	private class StatsRoomItemPool : UIListItemPool<UIStatsRoomItem>
	{
	}
	
	[SerializeField]
	private StatsRoomItemPool statsItemPool = null!;

	private UIStateHelper _stateHelper = null!;
	
	void Awake()
	{
		statsItemPool.Init(32);
		_stateHelper = GetComponent<UIStateHelper>();
	}

	public void SelectDefaultTag()
	{
		UITool.SetToggle(defaultToggle, true);
	}
	
	public void UpdateStatus()
	{
		var guestIncome = Data.HotelData.Data.GetGuestRoomStatsIncome();
		guestRoomGain.text = UITool.ToCurrencyString(guestIncome);
		
		var serveIncome = Data.HotelData.Data.GetServeRoomStatsIncome();
		serviceRoomGain.text = UITool.ToCurrencyString(serveIncome);
		
		// Parking gain is per hour, so it is multiplied by 24 to match the daily figures; 15 per
		// hour shows 360.
		var parkingIncome = Data.HotelData.Data.GetParkingHourGain() * 24;
		parkingRoomGain.text = UITool.ToCurrencyString(parkingIncome);

		var salary = Data.HotelData.Data.GetTotalSalary();
		salaryCost.text = UITool.ToCurrencyString(salary);
		
		var adCost = Data.HotelData.Data.GetTotalAdCost();
		adsCost.text = UITool.ToCurrencyString(adCost);
		
		// A negative balance flips the accounts icon vertically and sets the Red state; zero or
		// more keeps the icon upright and sets Green.
		var daily = guestIncome + serveIncome + parkingIncome - salary - adCost;
		dailyAccounts.text = UITool.ToCurrencyString(daily);
		
		accountsIcon.localScale = new Vector2(1, daily >= 0 ? 1 : -1);
		
		_stateHelper.SetState(daily >= 0 ? "Green" : "Red");

		var (full, total) = Data.HotelData.GuestRoom.Occupancy();
		guestRoomFullRate.text = $"{full}/{total}";
	}
	
	public void SelectToggle(Toggle toggle)
	{
	}

	public void ShowGuestRoomsStatus(bool open)
	{
		if (open) ListGuestRoomsStatus();
	}
	
	public void ShowServeRoomsStatus(bool open)
	{
		if (open) ListServeRoomsStatus();
	}
	
	public void ListGuestRoomsStatus()
	{
		statsItemPool.pool.RecycleAll();
		var all = Data.HotelData.GuestRoom.rooms.Where(r => r.unlocked).ToArray();
		var best = FindBestRoom(all);
		foreach (var room in all)
		{
			ShowListItem(room, best);
		}
	}
	
	public void ListServeRoomsStatus()
	{
		statsItemPool.pool.RecycleAll();
		var all = Data.HotelData.Data.AllRooms.Where(r => r.RoomType != RoomType.GuestRoom && r.unlocked).ToArray();
		var best = FindBestRoom(all);
		foreach (var room in all)
		{
			ShowListItem(room, best);
		}
	}

	private Data.RoomData? FindBestRoom<T>(IList<T> data) where T : Data.RoomData
	{
		// Starting from 0 means a room is best only with a positive final stat, and ties keep the
		// earlier room; when nothing is positive the result is null and no entry is marked Best.
		var max = 0F;
		Data.RoomData? best = null;
		foreach (var room in data)
		{
			if (room.unlocked)
			{
				var income = room.CalcStatsFinal();
				if (income > max)
				{
					best = room;
					max = income;
				}
			}
		}

		return best;
	}

	private void ShowListItem(Data.RoomData room, Data.RoomData? best)
	{
		var ins = statsItemPool.SpawnItem();
		ins.SetRoom(room);
		// Every other room is Normal when its stats income covers its salary, including an exact
		// tie, and Loss otherwise.
		if (best == room)
		{
			ins.MarkStatus("Best");
			return;
		}
		
		var income = room.CalcStatsIncome();
		var salary = room.CalcSalary();

		if (income >= salary)
		{
			ins.MarkStatus("Normal");
		}
		else
		{
			ins.MarkStatus("Loss");
		}
	}
}
