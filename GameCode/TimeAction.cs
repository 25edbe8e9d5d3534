using System;

namespace GameCode
{
    public class TimeAction
    {
        /// <summary>
        /// Random id from a Guid hash, which two actions can still share by chance.
        /// </summary>
        public TimeAction() // 给个唯一id比较好
        {
            eventId = Guid.NewGuid().GetHashCode();
        }
        
        /// <summary>
        /// Clock time written as a number, hhmmss, so 12:12:12 becomes 121212.
        /// </summary>
        public int timeId; // 时间标准 如何将12:12:12替换成121212
        public int eventId;
        public string title;
        /// <summary>
        /// <list type="bullet">
        /// <item>0: 执行中</item>
        /// <item>1: 已执行</item>
        /// </list>
        /// </summary>
        public int status; // 事件状态
        public int priority; // 优先级
        public int execution; // 执行任务
        public int type; // 依赖系统
        
        /// <summary>
        /// When set, an action added after its time runs at once.
        /// </summary>
        public bool triggerIfPass; // 是否记录之前丢失的事件
        public int lifeTimes; // 有限次执行
        public Action action;
        public object target;
    }
}
