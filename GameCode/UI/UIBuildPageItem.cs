/*
 * Represents one row of the build page, standing for a group of rooms of the same kind, with
 * SampleRoom (the first of them) giving the type, config and deploy slot. UpdateItem fills in the
 * icon, unlocked count, name and description. It then either watches money and power to show the
 * next locked room's cost and buildability, or marks the row as Maximum. The build button hands
 * the next locked room to the owning UIHotelManage. The deploy buttons either place the owner's
 * pending deploy target in the room or, with none pending, recall the occupant or open a selector.
 * Rooms must be set before Start, and Owner before any click.
 */
using System;
using System.Linq;
using Config;
using Core;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI;

public class UIBuildPageItem : MonoBehaviour
{
	public UIHotelManage Owner { get; set; } = null!;
	
	public Image icon = null!;
	public Text count = null!;
	public Text roomName = null!;
	public Text roomDesc = null!;
	public Text powerCost = null!;
	public Button buildButton = null!;
	public Button deployButton = null!;
	public Button deployPetButton = null!;

	[SerializeField]
	private UIStateHelper buildButtonState = null!;
	[SerializeField]
	private UIStateHelper powerCostState = null!;

	private GameObject _price = null!;

	private const string Maximum = "Maximum";
	private const string Level = "Level";
	private const string LowPower = "LowPower";

	public RoomType RoomType => SampleRoom.RoomType;
	private Room SampleRoom => Rooms[0];

	private Room[]? _rooms;
	public Room[] Rooms
	{
		// Reading before assignment throws instead of returning null, so every member using
		// SampleRoom needs Rooms set first, as UIHotelManage.SpawnItem does.
		get => _rooms ?? throw new NullReferenceException("Rooms Not Initialized");
		set => _rooms = value;
	}

	/// <summary>
	/// True while at least one room in the group is still locked; UIHotelManage uses it to sort
	/// buildable rows first.
	/// </summary>
	public bool HasLocked() => Rooms.Any(r => !r.Unlocked);

	void Awake()
	{
		// Replaces the serialized buildButtonState with this object's own UIStateHelper; _price is
		// the build button's child named Price, found once here.
		buildButtonState = GetComponent<UIStateHelper>();
		_price = buildButton.transform.Find("Price").gameObject;
		buildButton.onClick.AddListener(OnClickBuild);
		deployButton.onClick.AddListener(OnClickDeploy);
		deployPetButton.onClick.AddListener(OnClickDeployPet);
	}

	void Start()
	{
		// Skips the red dot registration when the sample room tests as false.
		if (!SampleRoom) return;
		RedDotSystem.instance?
		            .AddNode("Build", SampleRoom.roomData.TypeId.ToString(), "MBtnBuild")
		            .AddLeave(buildButton.GetComponent<RectTransform>(), RectTransform.Edge.Top, new Vector2(0, 0));
	}

	private IDisposable? _operatorUpdateDisposer;
	private IDisposable? _updateStatusDisposer;
	
	private void OnEnable()
	{
		// Watches replacements in the player's operator collection while enabled so the deploy
		// button follows them; OnDisable disposes this together with the status subscription.
		_operatorUpdateDisposer = Data.PlayerData.Data.Operators.ObserveReplace()
		  .Subscribe(OnOperatorUpdate);
	}

	private void OnOperatorUpdate(CollectionReplaceEvent<Data.OperatorData> cre)
	{
		UpdateDeployButton();
	}

	private void OnDisable()
	{
		_operatorUpdateDisposer?.Dispose();
		_updateStatusDisposer?.Dispose();
		_updateStatusDisposer = null;
	}

	private Room? FindNextLockRoom()
	{
		// Returns the first locked room in array order, so rooms are built in the order the group
		// was given; null when all are unlocked.
		for (var i = 0; i < Rooms.Length; i++)
		{
			var r = Rooms[i];
			if (!r.Unlocked) return r;
		}
		
		return null;
	}

	public void OnDeployUpdate(Data.IDeploy deploy)
	{
		// Reacts only when the deployed location equals this row's room type id.
		if (deploy.DeployedLocation == SampleRoom.roomData.TypeId)
		{
			UpdateDeployButton();
			UpdateDeployPetButton();
		}
	}
	
	public void UpdateItem()
	{
		UpdateDeployButton();
		UpdateDeployPetButton();
		
		// With three rooms of which two are unlocked, the count reads 2/3 and the row goes on to
		// UpdateStatus; at 3/3 it is set to Maximum.
		var max = Rooms.Length;
		var cur = Rooms.Count(r => r.Unlocked);
		UITool.SetRoomIconImage(icon, SampleRoom.Config);
		count.text = $"{cur}/{max}";
		var room = Rooms[0];
		// Guest rooms are grouped by level, so their name comes from the level; other types use
		// the config name.
		if (room.RoomType == RoomType.GuestRoom)
		{
			UITool.SetRoomNameOfLevel(roomName, room.Config.level);
		}
		else
		{
			roomName.text = room.roomData.Config.name;
		}
		
		roomDesc.text = room.roomData.Config.desc;

		// UpdateStatus returning false (no locked room left) also falls through to Maximum, with
		// its subscription cleared.
		if (max > cur && UpdateStatus()) return;
		
		_updateStatusDisposer?.Dispose();
		_updateStatusDisposer = null;
		SetStatus(Maximum);
	}

	private bool UpdateStatus()
	{
		// Drops any earlier subscription first so only one watcher updates this row.
		_updateStatusDisposer?.Dispose();

		var next = FindNextLockRoom();

		if (next != null)
		{
			// On each money or power change, re-reads the next room's config, writes its power
			// cost and coin price, and sets Level when CanBuildRoom passes or LowPower when it
			// throws an HException, whose key also sets the power cost state.
			_updateStatusDisposer = Data.HotelData.Data.SubscribeMoneyAndPowerChange(() =>
			{
				var data = ConfigRoom.FindOfId(next.roomId, true);
				powerCost.text = data.power.ToString();
				UITool.SetPrice(_price, PlayerItemType.Coin, data.buildPrice);
				try
				{
					Data.HotelData.Data.CanBuildRoom(data, true);
					SetStatus(Level);
				}
				catch (HException e)
				{
					powerCostState.SetState(e.key);
					SetStatus(LowPower);
				}
			});
			return true;
		}

		return false;
	}
	
	private void SetStatus(string status)
	{
		buildButtonState.SetState(status);
	}
	
	private void OnClickBuild()
	{
		Owner.BuildRoom(FindNextLockRoom(), this);
	}

	private void UpdateDeployButton() 
	{
		// Shows Deploy when no operator is in this room, and Recall plus the operator's icon
		// otherwise; UpdateDeployPetButton does the same for pets.
		var op = Data.Deployer.instance.GetDeployOfRoom(SampleRoom.roomData.TypeId);
		deployButton.GetComponent<UIStateHelper>().SetState(op == null ? "Deploy" : "Recall");
		if (op != null) UITool.SetImageSprite(deployButton.transform.Find("Icon").GetComponent<Image>(), AssetHelper.OperatorIcon(op.Config.path));
	}

	private void UpdateDeployPetButton() 
	{
		var petData = Data.Deployer.instance.GetPetOfRoom(SampleRoom.roomData.TypeId);
		deployPetButton.GetComponent<UIStateHelper>().SetState(petData == null ? "Deploy" : "Recall");
		if (petData != null) UITool.SetImageSprite(deployPetButton.transform.Find("Icon").GetComponent<Image>(), AssetHelper.Pet(petData.Config.path));
	}

	private void OnClickDeploy()
	{
		// With a deploy target pending on the owner, only an operator is accepted, and only into
		// an empty room; success closes the manage window.
		if (Owner.DeployingTarget != null)
		{
			if (Owner.DeployingTarget is not Data.OperatorData) return;
			if (Data.Deployer.instance.GetDeployOfRoom(SampleRoom.roomData.TypeId) != null) return;
			
			// 将干员部署到房间中
			if (Data.Deployer.instance.DeployToRoom(Owner.DeployingTarget, SampleRoom.roomData.TypeId))
			{
				// 关闭当前界面
				if (UIController<UIHotelManage>.Instance) UIController<UIHotelManage>.Instance.Close();
			}
		}
		else
		{
			// 检查有没有已经部署的干员
			var op = Data.Deployer.instance.GetDeployOfRoom(SampleRoom.roomData.TypeId);
			// With no target pending, an occupied room asks to confirm a recall; an empty one
			// shows a toast when no operator can be deployed, or else opens the operator bag as a
			// selector for this room.
			if (op != null)
			{
				UIMessage.ShowAsDouble("UIOperator", "RecallConfirm", () =>
				{
					if (Data.Deployer.instance.Recall(op)) UpdateDeployButton();
				});
			}
			else
			{
				// 检查有没有干员可用
				if (!Data.PlayerData.Data.HasDeployableOperator())
				{
					UITool.ShowLocalizedToast("UIOperator", "NoOpValid");	
				}
				else
				{
					UIOperator.OpenBag(manage =>
					{
						manage.AsDeploySelector(SampleRoom.roomData.TypeId);
					});
				}
				
			}
		}
	}

	private void OnClickDeployPet()
	{
		// Mirrors OnClickDeploy for pets, using the pet slot, the pet availability check and the
		// pet selector.
		if (Owner.DeployingTarget != null)
		{
			if (Owner.DeployingTarget is not Data.PetData) return;
			if (Data.Deployer.instance.GetPetOfRoom(SampleRoom.roomData.TypeId) != null) return;
			
			// 将宠物部署到房间中
			if (Data.Deployer.instance.DeployToRoom(Owner.DeployingTarget, SampleRoom.roomData.TypeId))
			{
				// 关闭当前界面
				if (UIController<UIHotelManage>.Instance) UIController<UIHotelManage>.Instance.Close();
			}
		}
		else
		{
			// 检查有没有已经部署的宠物
			var petData = Data.Deployer.instance.GetPetOfRoom(SampleRoom.roomData.TypeId);
			if (petData != null)
			{
				UIMessage.ShowAsDouble("UIOperator", "RecallConfirm", () =>
				{
					if (Data.Deployer.instance.Recall(petData)) UpdateDeployPetButton();
				});
			}
			else
			{
				// 检查有没有宠物可用
				if (!Data.PetData.HasDeployableOperator())
				{
					UITool.ShowLocalizedToast("UIOperator", "NoPetValid");	
				}
				else
				{
					UIOperator.OpenPet(manage =>
					{
						manage.AsDeploySelector(SampleRoom.roomData.TypeId);
					});
				}
			}
		}
	}
}
