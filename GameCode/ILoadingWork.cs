/*
 * Two loading contracts: a listener told when a LoadingTask starts and finishes, and a unit of
 * work that reports its progress, completion and timeout, and whether it may be ignored.
 */
namespace GameCode
{
    public interface ILoadingTaskListener
    {
        void OnTaskDone(LoadingTask lt);
        void OnTaskStart(LoadingTask lt);
    }
    
    public interface ILoadingWork
    {
        float GetProgress();
        bool IsDone();
        bool Ignore{ get; }
        /// <summary>
        /// 工作开始
        /// </summary>
        void Start();

        /// <summary>
        /// 工作结束
        /// </summary>
        void Complete();

        /// <summary>
        /// 是否超时
        /// </summary>
        /// <returns></returns>
        bool IsTimeout();
    }
}
