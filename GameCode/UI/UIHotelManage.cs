/*
 * Drives the hotel management window with four tabs (stats, members, build, advertisement). Each
 * tab is opened by switching its toggle on and is filled by the matching Open*Page handler. The
 * build tab creates its rows once from RoomManager, grouped by room type and guest rooms also by
 * level, and afterwards only refreshes them; the member tab is rebuilt on every opening. While the
 * window is open, operator replacements and Deployer changes are passed to every build row
 * whenever the build tab is showing. AsDeployer puts the window in a deploy-target mode that locks
 * the tabs and build buttons until the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Config;
using Core;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI;

public class UIHotelManage : UIController<UIHotelManage>
{
	[SerializeField]
	public BuildPageInfo buildPage = null!;

	[SerializeField]
	private MemberPageInfo memberPage = null!;

	private UIHotelManageStats _statsPage = null!;

	private UIAdvertisement _adPage = null!;
	
	// tag
	[SerializeField]
	private Toggle statsTag = null!;
	
	[SerializeField]
	private Toggle memberTag = null!;
	
	[SerializeField]
	private Toggle buildTag = null!;
	
	[SerializeField]
	private Toggle adTag = null!;
	
	protected override void OnAwake()
	{
		// The true argument includes inactive children, so tab pages that start hidden are still
		// found.
		_adPage = GetComponentInChildren<UIAdvertisement>(true);
		_statsPage = GetComponentInChildren<UIHotelManageStats>(true);
		RedDotSystem.instance?.AddNode("Build", "MBtnBuild")?.AddLeave(buildTag);
	}

	protected override void OnOpen()
	{
		Data.PlayerData.Data.Operators
           .ObserveReplace()
           .Subscribe(e =>
            {
	            // Only build rows care; while the build tab is hidden the event is ignored, and
	            // the rows are refreshed by UpdateItem the next time the tab opens.
	            if (buildPage.Show)
	            {
		            foreach (var item in buildPage.AllItems)
		            {
			            item.OnDeployUpdate(e.NewValue);
		            }
	            }
            })
           .AddTo(closeDisposable);
		
		Data.Deployer.instance.OnChange
		        .Subscribe(deploy =>
		         {
			         if (buildPage.Show)
			         {
				         foreach (var item in buildPage.AllItems)
				         {
					         item.OnDeployUpdate(deploy);
				         }
			         }

		         })
		        .AddTo(closeDisposable);
	}

	protected override void OnClose(bool destroy)
	{
		// Build rows are recycled only when the window is destroyed; a plain close keeps them for
		// the next opening.
		if (destroy) buildPage.Clear();
		if (DeployingTarget != null)
		{
			// Leaving deploy mode re-enables the tabs and build buttons before the target is
			// cleared.
			AsDeployer(null);
			DeployingTarget = null;
		}
	}

	private void OpenAsBuild()
	{
		UITool.SetToggle(buildTag, true);
	}

	public Data.IDeploy? DeployingTarget { get; private set; }

	public void AsDeployer(Data.IDeploy? od)
	{
		DeployingTarget = od;
		// Any non-null target disables every tab toggle and every row's build button; null
		// restores them.
		var status = od != null;
		adTag.interactable = !status;
		buildTag.interactable = !status;
		statsTag.interactable = !status;
		memberTag.interactable = !status;
		foreach (var item in buildPage.AllItems)
		{
			item.buildButton.interactable = !status;
		}
	}

	public static void OpenBuild(Action<UIHotelManage>? manage = null)
	{
		OpenUI(o =>
		{
			o.OpenAsBuild();
			manage?.Invoke(o);
		});
	}
	
	public static void OpenAd(Action<UIHotelManage>? manage = null)
	{
		OpenUI(o =>
		{
			o.OpenAsAd();
			manage?.Invoke(o);
		});
	}

	public void OpenAsMember()
	{
		UITool.SetToggle(memberTag, true);
	}
	
	public void OpenAsStats()
	{
		UITool.SetToggle(statsTag, true);
	}
	
	public void OpenAsAd()
	{
		UITool.SetToggle(adTag, true);
	}

	public void OpenBuildPage(bool open)
	{
		// The list is filled before Show is set, and Show is what the OnOpen handlers check.
		if (open) ListAllTypeBuildRooms();
		buildPage.Show = open;
	}

	public void OpenEmployeePage(bool open)
	{
		if (open) ListAllJobRooms();
	}

	public void OpenStatsPage(bool open)
	{
		if (open) ShowHotelStats();
	}
	
	public void OpenAdPage(bool open)
	{
		if (open) _adPage.OnStart();
	}
	
	[Serializable]
	public class BuildPageInfo
	{
		public VerticalLayoutGroup itemGrid = null!;
		public UIBuildPageItem itemPrefab = null!;
		public ScrollRect scrollRect = null!;
		
		public bool Show { get; set; }
		public bool Initialized { get; set; }

		private readonly ComponentPool<UIBuildPageItem> _itemPool = new(32);

		public List<UIBuildPageItem> AllItems => _itemPool.Pool;

		public UIBuildPageItem SpawnItem()
		{
			return _itemPool.Spawn(itemPrefab, itemGrid.transform, false);
		}

		public void Clear()
		{
			_itemPool.RecycleAll();
		}
	}

	private void ListAllTypeBuildRooms()
	{
		// After the first listing, the existing rows are only refreshed.
		if (buildPage.Initialized)
		{
			foreach (var pageItem in buildPage.AllItems)
			{
				pageItem.UpdateItem();
			}
			return;
		}

		// 对当前的事件列表的房间进行分类，并将等级信息整理到一个组里
		var noBuildRooms = RoomManager.instance.Rooms;

		var roomGroup = noBuildRooms
		               .GroupBy(r => r.RoomType, r => r,
			                (type, room) => new { type, rooms = room });

		foreach (var item in roomGroup)
		{
			// Guest rooms get one row per config level, and every other type gets one row for all
			// its rooms; for example, guest rooms of levels 1 and 2 plus two hall rooms give three
			// rows.
			if (item.type == RoomType.GuestRoom)
			{
				var guestRoomLevelGroup = item.rooms
				                              .GroupBy(r => r.Config.level, r => r,
					                               (level, room) =>
						                               new { level, rooms = room });
			
				foreach (var subItem in guestRoomLevelGroup)
				{
					SpawnItem(subItem.rooms.ToArray());
				}
			}
			else
			{
				SpawnItem(item.rooms.ToArray());
			}
		}
		
		buildPage.Initialized = true;
		
		// 排序一下，让可以建造房间的放在最上面
		buildPage.AllItems.Sort((item1, item2) =>
		{
			// Rows that still have a locked room come before fully built ones; List.Sort is not
			// stable, so rows with equal keys may change their relative order.
			var canBuild1 = item1.HasLocked();
			var canBuild2 = item2.HasLocked();
			return (canBuild2 ? 1 : 0) - (canBuild1 ? 1 : 0);
		});
		
		// Matches the transform order to the sorted list so the layout group displays the same
		// order.
		for (var index = 0; index < buildPage.AllItems.Count; index++)
		{
			var item = buildPage.AllItems[index];
			item.transform.SetSiblingIndex(index);
		}
	}

	private void SpawnItem(Room[] rooms)
	{
		var obj = buildPage.SpawnItem();
		obj.Rooms = rooms;
		obj.Owner = this;
		obj.UpdateItem();
	}

	/// <summary>
	/// Builds nothing when the row has no locked room left; the window closes only when
	/// BuildNewRoom reports success.
	/// </summary>
	public void BuildRoom(Room? room, UIBuildPageItem item)
	{
		if (room == null) return;
		
		if (HotelManager.instance.BuildNewRoom(room))
		{
			Close();
		}
	}
	
	[Serializable]
	public class MemberPageInfo
	{
		public UIHireAndFire hireAndFire = null!;
		public VerticalLayoutGroup roomList = null!;
		public UIMemberPageItem roomListItemPrefab = null!;

		private readonly ComponentPool<UIMemberPageItem> _itemPool = new(32);

		public UIMemberPageItem SpawnItem()
		{
			var item = _itemPool.Spawn(roomListItemPrefab, roomList.transform, false);
			item.Toggle.group = roomList.GetComponent<ToggleGroup>();
			return item;
		}

		public void SelectDefault()
		{
			// Selects the first pooled row, so at least one row must have been spawned.
			UITool.SetToggle(_itemPool.Pool[0].Toggle, true);
		}
		
		public void Clear()
		{
			_itemPool.RecycleAll();
		}
		
		public UIMemberPageItem? FindByRoom(Room room)
		{
			foreach (var item in _itemPool)
			{
				if (item.Room == room)
				{
					return item;
				}
			}

			return null;
		}
	}
	
	private void ListAllJobRooms()
	{
		memberPage.Clear();
		// Only rooms whose config needs employees get a member row; the list is cleared and
		// respawned on every opening.
		var allRooms = RoomManager.instance.Rooms.Where(r => r.roomData.Config.NeedEmployee);
		foreach (var item in allRooms)
		{
			var ui = memberPage.SpawnItem();
			ui.Room = item;
			ui.Owner = this;
			ui.UpdateStatus();
		}

		memberPage.SelectDefault();
	}

	private void ShowHotelStats()
	{
		_statsPage.UpdateStatus();
		_statsPage.SelectDefaultTag();
	}
	private void UpdateSelectedMemberItem(UIMemberPageItem item)
	{
		item.UpdateStatus();
		OnJobRoomSelected(item);
	}

	public void OnJobRoomSelected(UIMemberPageItem item)
	{
		memberPage.hireAndFire.ShowRoomEmployees(item.Room);
	}

	public void HireRoomEmployee()
	{
		// Finds the row for the room shown in the hire panel; once hiring completes, that row's
		// status and the hire panel are refreshed.
		var memberItem = memberPage.FindByRoom(memberPage.hireAndFire.Room);
		if (memberItem != null)
		{
			HotelManager.instance.HireEmployeeToRoom(
				memberItem.Room, 
				data => UpdateSelectedMemberItem(memberItem)
			);
		}
		else
		{
			Dbg.ErrorT(this, "招聘UI错误");
		}
	}
	
	public void FireRoomEmployee()
	{
		var memberItem = memberPage.FindByRoom(memberPage.hireAndFire.Room);
		if (memberItem != null)
		{
			HotelManager.instance.FireEmployeeFromRoom(
				memberItem.Room, 
				data => UpdateSelectedMemberItem(memberItem)
			);
		}
		else
		{
			Dbg.ErrorT(this, "解雇UI错误");
		}
	}

	public UIBuildPageItem FocusOnBuildButton(RoomType type)
	{
		var index = -1;
		UIBuildPageItem? item = null;

		for (var i = 0; i < buildPage.AllItems.Count; i++)
		{
			var bpi = buildPage.AllItems[i];
			if (bpi.RoomType == type) 
			{
				index = i;
				item = bpi;
				break;
			}
		}

		// Throws when no build row has the requested type, for example before the build tab has
		// been listed.
		if (index == -1 || item == null) throw new Exception("FocusOnBuildHallRoom Error");
		
		var roomCount = buildPage.AllItems.Count;
		
		// index / 2 / (count / 2) equals index / count, so the position is 1 minus the row's share
		// of the list: row 3 of 10 gives 0.7, where 1 is the top.
		buildPage.scrollRect.verticalNormalizedPosition = 1 - index / 2F / (roomCount / 2F);

		return item;
	}

	public Vector2 FocusOnBuildHallRoomDeployButton()
	{
		// Returns the world position of the hall room row's deploy button after scrolling to it.
		return FocusOnBuildButton(RoomType.HallRoom).deployButton.transform.position;
	}
}
