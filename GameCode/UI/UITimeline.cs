/*
 * Shows the game clock as 12-hour text and a toggled time board that scrolls with the current
 * time. The board has hour marks along the top and one bar per room opening window, with one row
 * per distinct room config. OnUpdate rebuilds the open-room icons and the board on a cooldown, and
 * the board is also rebuilt right after it opens. Marks and room lines use the same pass: clear
 * every updated flag, get or spawn and flag an entry for each item in view, then recycle the
 * unflagged ones. The rect's height grows and shrinks with the number of room rows.
 */
using Config;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Core;
using GameCode.Data;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using ActorEngine = Core.ActorEngine;

namespace GameCode.UI
{
    public class UITimeline : EngineActorController
    {
        /// <summary>
        /// Height of the rect with no room rows; each row adds roomLineSpace.
        /// </summary>
        [Header("基础高度")]
        public float height = 150;
        /// <summary>
        /// Horizontal pixels per hour, used for mark spacing, bar lengths and bar offsets.
        /// </summary>
        public float lineSpace = 80;
        public float roomLineSpace = 30;
        /// <summary>
        /// Y offset of the first room row.
        /// </summary>
        public float bottom = 40;
        /// <summary>
        /// X position that stands for the current time; marks and bars are placed relative to it.
        /// </summary>
        public float startXOffset;
        public TextMeshProUGUI timeText;
        /// <summary>
        /// Hours added to the mark time passed to GetOrAddTimeMark; the mark's position and label
        /// use the index without this offset.
        /// </summary>
        public int startHourOffset;

        private readonly StringBuilder _timeBuilder = new StringBuilder();
        /// <summary>
        /// Number of hour marks across the rect width, set in Awake.
        /// </summary>
        private int _hourAmount;
        private RectTransform _rectTransform;
        private class RoomTimeIconData
        {
            public int id;
            public Transform icon;
        }

        [SerializeField] private RectTransform currTimeArrow;
        [SerializeField] private Button openButton;
        [SerializeField] private DeltaTimeCd updateCd;
        
        [SerializeField] private UIListItemRectTransformPool timeMarkPool;
        private class TimeMarkData
        {
            public int hour;
            public System.TimeSpan timeSpan;
            public RectTransform inst;
            public Text text;
            public bool updated;
            
            public void SetInstance(RectTransform t)
            {
                inst = t;
                text = t.GetComponentInChildren<Text>();
            }
        }
        /// <summary>
        /// Marks in use, at most one per hour of day, since lookup matches on the Hours component.
        /// </summary>
        private List<TimeMarkData> _markData;
        
        private List<RoomData> _rooms;
        [SerializeField] private RoomLineColor[] roomLineColor;

        private bool _timeBoardOpen;
        [SerializeField] private GameObject timeBoard;
        
        /// <summary>
        /// Last 24-hour hour and minute written to timeText.
        /// </summary>
        private (int hour, int min) _lastTime;
        
        [SerializeField] private UIListItemRectTransformPool roomLinePool;
        /// <summary>
        /// Bars in use, one per room config and window index.
        /// </summary>
        private List<RoomLineData> _roomLines;
        /// <summary>
        /// Distinct configs that have at least one bar, kept sorted by RoomWeight; a config's index
        /// in this list is its row.
        /// </summary>
        private List<ConfigRoom.Data> _configRooms;
        
        private class RoomLineData
        {
            public ConfigRoom.Data config;
            public int timeIndex;
            public System.TimeSpan timeLength;
            public System.TimeSpan openTime;
            public bool updated;
            
            public RectTransform transform;
            public Image line;
            public Image icon;
            public Text title;
            public RectTransform head;

            public bool IsLine(ConfigRoom.Data c, int i)
            {
                return c == config && timeIndex == i;
            }
            
            public void SetInstance(RectTransform instance)
            {
                transform = instance;
                // Expects children named Head and Line, with Icon and Title under Head.
                head = instance.Find("Head").GetComponent<RectTransform>();
                line = instance.Find("Line").GetComponent<Image>();
                icon = head.Find("Icon").GetComponent<Image>();
                title = head.Find("Title").GetComponent<Text>();
            }

            public void CalcTime()
            {
                var startV = config.GetOpenTime(timeIndex);
                var endV = config.GetCloseTime(timeIndex);
                var open = startV.ToTimeSpan();
                var close = endV.ToTimeSpan();
                // A close earlier than the open means the window runs past midnight, so a day is
                // added: open 22:00 and close 02:00 give a four-hour length.
                if (close < open)
                {
                    close += new System.TimeSpan(1, 0, 0, 0);
                }

                openTime = open;
                timeLength = close - open;
            }
        }
        
        [System.Serializable] 
        private class RoomLineColor
        {
            public RoomType roomType;
            public Color color = Color.white;
        }

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            // A width of 800 with lineSpace 80 gives ceil(10) + 1 = 11 marks.
            _hourAmount = Mathf.CeilToInt(_rectTransform.rect.width / lineSpace) + 1;
            _markData = new List<TimeMarkData>(_hourAmount);
            _roomLines = new List<RoomLineData>(16);
            
            timeMarkPool.Init(_hourAmount);
            roomLinePool.Init(16);
            roomTimeIconPool.Init(8);
            updateCd.Reset();
            _configRooms = new List<ConfigRoom.Data>(8);
            // The lists and pools must exist before InitRooms and SetTimelineRectHeight run, since
            // SetTimelineRectHeight reads _configRooms.
            _rtIcons = new Dictionary<int, RoomTimeIconData>(8);
 
            InitRooms();
            InitCurrTimePointer();
            SetTimelineRectHeight();
            openButton.OnClickAsObservable().Subscribe(_ => Open());
        }

        private void OnEnable()
        {
            // Subscribes SetTime to clock changes and adds this controller to the actor engine;
            // OnDisable undoes both.
            ClassSingleton<TimeSystem>.instance.SubscribeTime(SetTime);
            ClassSingleton<ActorEngine>.instance.AddController(this, true);
        }

        private void OnDisable()
        {
            // Both singletons are null-checked here, unlike in OnEnable.
            if (ClassSingleton<TimeSystem>.instance != null)
                ClassSingleton<TimeSystem>.instance.OnTimeChange -= SetTime;
            
            ClassSingleton<ActorEngine>.instance?.RemoveController(this);
        }

        private void SetTime(System.TimeSpan time)
        {
            var hour = time.Hours;
            var min = time.Minutes;
            // The text is rebuilt only when the hour or minute changes.
            if (_lastTime.hour == hour && _lastTime.min == min) 
                return;
            _timeBuilder.Clear();
            var origHour = hour;
            // The suffix comes from the 24-hour value before it is reduced. Hours above 12 drop by
            // 12, so 15 becomes 3, while 0 and 12 stay as they are.
            var suffix = hour.GetHour24Suffix();
            if (hour > 12)
            {
                hour -= 12;
            }
            
            var hour1 = hour.ToTimeComposeString();
            var min1 = min.ToTimeComposeString();
            _timeBuilder.Append(hour1);
            _timeBuilder.Append(':');
            _timeBuilder.Append(min1);
            _timeBuilder.Append(suffix);
            timeText.text = _timeBuilder.ToString();

            _lastTime.hour = origHour;
            _lastTime.min = min;
        }

        private int RoomWeight(ConfigRoom.Data config)
        {
            // Sort key: the config's open time plus the integer value of its room type.
            return config.openTime + (int)config.roomType;
        }

        private void InitRooms()
        {
            // Keeps only rooms whose config has a first opening window, ordered by RoomWeight.
            _rooms = HotelData.Data.AllRooms.Where(r => r.Config.HasOpen1).OrderBy(r => RoomWeight(r.Config)).ToList();
        }
        
        private void InitCurrTimePointer()
        {
            var offset = currTimeArrow.anchoredPosition;
            offset.x = startXOffset;
            currTimeArrow.anchoredPosition = offset;
        }

        private RoomLineColor FindRoomLineColor(RoomType type)
        {
            return System.Array.Find(roomLineColor, r => r.roomType == type);
        }

        private TimeMarkData GetOrAddTimeMark(System.TimeSpan time)
        {
            TimeMarkData timeMark;
            foreach (var t in _markData)
            {
                // Marks match on hour of day only; a matching mark is reused and its timeSpan is
                // replaced.
                if (t.hour == time.Hours)
                {
                    timeMark = t;
                    timeMark.timeSpan = time;
                    return timeMark;
                }
            }

            timeMark = new TimeMarkData { hour = time.Hours, timeSpan = time };
            timeMark.SetInstance(timeMarkPool.SpawnItem());
            _markData.Add(timeMark);

            return timeMark;
        }

        private void EvaluateTimeMarks()
        {
            for (var i = 0; i < _markData.Count; i++)
            {
                var mark = _markData[i];
                if (mark.updated == false)
                {
                    timeMarkPool.pool.Recycle(mark.inst);
                    // Stepping i back after a removal keeps the next item from being skipped.
                    _markData.RemoveAt(i--);
                }
            }
        }
        
        private void UpdateTimeMarks(System.TimeSpan time)
        {
            foreach (var t in _markData)
            {
                t.updated = false;
            }

            for (var i = 0; i < _hourAmount; i++)
            {
                var realI = i + startHourOffset;
                var mark = GetOrAddTimeMark(time + new System.TimeSpan(realI, 0, 0));
                var inst = mark.inst;
                // Hours elapsed within the current hour. At 10:30 this is 0.5, so mark i sits at
                // (i - 0.5) * lineSpace + startXOffset, and the marks slide left as time passes.
                var esc = ((time - new System.TimeSpan(time.Days, time.Hours, 0, 0)).ToSeconds() / 3600f);
                inst.anchoredPosition = new Vector2(i * lineSpace - esc * lineSpace + startXOffset, 0);
                // The label hour wraps through the TimeSpan Hours component: at 23:00 with i = 2
                // the sum is one day and one hour, so the label shows 1.
                var t = new System.TimeSpan(time.Hours, 0, 0) + new System.TimeSpan(i, 0, 0);
                mark.text.text = t.Hours.ToHour24String();
                mark.updated = true;
            }

            EvaluateTimeMarks();
        }

        public void Open()
        {
            if (_timeBoardOpen)
            {
                timeBoard.SetActive(false);
                _timeBoardOpen = false;
                return;
            }
            
            timeBoard.SetActive(true);
            _timeBoardOpen = true;
            // The board is filled immediately instead of waiting for the next cooldown tick.
            UpdateTimeBoard(ClassSingleton<TimeSystem>.instance.Now);
        }

        private void UpdateTimeBoard(System.TimeSpan time)
        {
            UpdateTimeMarks(time);
            UpdateRoomTimeLines(time);
        }

        private void EvaluateRoomLines()
        {
            var needsSetHeight = false;
            for (var i = 0; i < _roomLines.Count; i++)
            {
                var rl = _roomLines[i];
                if (rl.updated == false)
                {
                    roomLinePool.pool.Recycle(rl.transform);
                    _roomLines.RemoveAt(i--);
                    // A config leaves the row list only when no remaining bar uses it, which moves
                    // the rows after it up by one.
                    if (_roomLines.All(r => r.config != rl.config))
                    {
                        _configRooms.Remove(rl.config);
                    }
                    needsSetHeight = true;
                }
            }

            if (needsSetHeight)
            {
                // Height is recomputed once after the sweep, and only if a bar was removed.
                SetTimelineRectHeight();
            }
        }

        /// <summary>
        /// The row count equals the number of distinct configs in use, since each config gets one
        /// row.
        /// </summary>
        int CountMaxRoomLineIndex()
        {
            return _configRooms.Count;
        }
        
        private RoomLineData GetOrAddRoomLine(ConfigRoom.Data config, int timeIndex, System.TimeSpan time)
        {
            foreach (var rl in _roomLines)
            {
                if (rl.IsLine(config, timeIndex))
                {
                    return rl;
                }
            }

            var roomLine = new RoomLineData();
            roomLine.config = config;
            roomLine.timeIndex = timeIndex;
            // A new bar computes its open time and length once; an existing bar keeps the values
            // it already has.
            roomLine.SetInstance(roomLinePool.SpawnItem());
            roomLine.CalcTime();
            _roomLines.Add(roomLine);
            
            // 更新排序
            if (_configRooms.Contains(config) == false)
            {
                _configRooms.Add(config);
                // Re-sorting can move other configs to new rows; UpdateRoomTimeLines reads each
                // index again afterward, so the positions follow.
                _configRooms.Sort((c1, c2) => RoomWeight(c1) - RoomWeight(c2));
            }

            // 设置长度
            var spaceLen = roomLine.timeLength.ToSeconds() / 3600f * lineSpace;
            var trans = roomLine.line.rectTransform;
            var size = trans.sizeDelta;
            trans.sizeDelta = new Vector2(spaceLen, size.y);

            var lc = FindRoomLineColor(config.roomType);
            if (lc != null)
            {
                roomLine.line.color = lc.color;
            }
            else
            {
                roomLine.line.color = Color.white;
                // A room type with no configured color falls back to white and logs an error.
                Dbg.ErrorT(this, $"Missing room time line color: {config.roomType}");
            }
            
            // 设置ICON
            UITool.SetImageSprite(roomLine.icon, AssetHelper.RoomTimeIcon(config.roomType));
            
            // 设置标题
            roomLine.title.text = config.name;
            
            SetTimelineRectHeight();
            
            return roomLine;
        }

        private void SetTimelineRectHeight()
        {
            var size = _rectTransform.sizeDelta;
            // With height 150, roomLineSpace 30 and three rows, this gives 240.
            _rectTransform.sizeDelta = new Vector2(size.x, height + CountMaxRoomLineIndex() * roomLineSpace);
        }
        
        private void UpdateRoomTimeLines(System.TimeSpan time)
        {
            foreach (var rl in _roomLines)
            {
                rl.updated = false;
            }

            foreach (var r in _rooms)
            {
                if (r.unlocked)
                {
                    var config = r.Config;
                    if (config.HasOpen1)
                    {
                        // Each room has at most three windows. The first missing one ends the check.
                        for (var j = 0; j < 3; j++)
                        {
                            if (config.HasTime(j) == false)
                                break;

                            var openTs = config.GetOpenTime(j).ToTimeSpan();
                            var closeTs = config.GetCloseTime(j).ToTimeSpan();
                            // 现在和close时已经暗下来了，故用下面的条件
                            if (openTs.Hours <= (time.Hours + _hourAmount))
                            {
                                // An overnight window adds 24 to its close hour, so a 22:00 to
                                // 02:00 window compares 26 against the current hour. Only whole
                                // hours are compared.
                                if (closeTs.Hours + (closeTs < openTs ? 24 : 0) >= (time.Hours))
                                {
                                    var rl = GetOrAddRoomLine(config, j, time);
                                    // The index is read after GetOrAddRoomLine, which may have
                                    // inserted a config and re-sorted the list.
                                    var i = _configRooms.IndexOf(config);
                                    // Offset of the window's open time from the current time of
                                    // day. With open at 14:00 and the time at 12:30 this is 1.5 h,
                                    // which puts the bar 120 px right of startXOffset when
                                    // lineSpace is 80; a window that has already opened gets a
                                    // negative offset.
                                    var esc1 = rl.openTime - new System.TimeSpan(time.Hours, time.Minutes, time.Seconds);
                                    var y = i * roomLineSpace + bottom;
                                    rl.transform.anchoredPosition = new Vector2(0, y);
                                    // The line keeps its own y; only the whole bar moves to the
                                    // row height.
                                    var hy = rl.line.rectTransform.anchoredPosition.y;
                                    rl.line.rectTransform.anchoredPosition =
                                        new Vector2(esc1.ToSeconds() / 3600f * lineSpace + startXOffset, hy);
                                    rl.updated = true;
                                }
                            }
                        }
                    }
                }
            }

            EvaluateRoomLines();
        }

        /// <summary>
        /// Icon per room id for rooms that are currently in their open time; an entry exists
        /// exactly while its icon is spawned.
        /// </summary>
        private Dictionary<int, RoomTimeIconData> _rtIcons;

        private void UpdateRoomTimeIcons()
        {
            foreach (var room in _rooms)
            {
                if (room.unlocked)
                {
                    // Rooms outside their open time lose their icon. Locked rooms are not visited,
                    // so their entries stay as they are.
                    if (room.InOpenTime(TimeSystem.seconds))
                    {
                        if (_rtIcons.ContainsKey(room.id) == false)
                        {
                            var data = new RoomTimeIconData();
                            var inst = roomTimeIconPool.SpawnItem();
                            data.id = room.id;
                            data.icon = inst;
                            UITool.SetImageSprite(inst.GetComponent<Image>(), AssetHelper.RoomTimeIcon(room.RoomType));
                            _rtIcons[room.id] = data;
                        }
                    }
                    else
                    {
                        if (_rtIcons.TryGetValue(room.id, out var data))
                        {
                            roomTimeIconPool.UnSpawnItem(data.icon);
                            _rtIcons.Remove(room.id);
                        }
                    }
                }
            }
        }

        protected override void OnUpdate(float deltaTime)
        {
            // Both refreshes run only when the cooldown fires, not every frame.
            if (updateCd.Update(deltaTime))
            {
                UpdateRoomTimeIcons();
                if (_timeBoardOpen)
                {
                    UpdateTimeBoard(ClassSingleton<TimeSystem>.instance.Now);
                }
            }
        }

        [SerializeField] 
        private UIListItemTransformPool roomTimeIconPool;
    }
}
