using System;
using System.Collections.Generic;

namespace GameCode.SDK
{
    /// <summary>
    /// SDK
    /// </summary>
    public interface ISdkAdapter
    {
        /// <summary>
        /// 跳转商店页面
        /// </summary>
        void OpenStoreUrl();
        
        /// <summary>
        /// IAP统计
        /// </summary>
        /// <param name="name"></param>
        /// <param name="amount"></param>
        /// <param name="currency"></param>
        /// <param name="transactionId"></param>
        void TrackRevenue(string name, double amount, string currency, string transactionId);
        
        /// <summary>
        /// 预加载远程配置替换本地配置
        /// </summary>
        void ReplaceRemoteConfig();

        /// <summary>
        /// 初始化地图时回调
        /// </summary>
        void OnMapInit();

        /// <summary>
        /// 加载地图前同步数据
        /// </summary>
        void SyncDataBeforeLoadingMapData(GameLoading loading);

        /// <summary>
        /// 新手引导开始时回调
        /// </summary>
        void OnGuideBegin(string currentGuideId);

        /// <summary>
        /// 新手引导完结时回调
        /// </summary>
        /// <param name="guideId">引导ID</param>
        void OnGuideCompleted(string guideId);

        /// <summary>
        /// 应用内评分
        /// </summary>
        /// <param name="onComplete"></param>
        void StartRating(Action<bool> onComplete);

        /// <summary>
        /// 应用进入后台/回到前台
        /// </summary>
        /// <param name="pauseStatus"></param>
        void OnApplicationPause(bool pauseStatus);

        /// <summary>
        /// 延迟登录
        /// </summary>
        /// <param name="actions"></param>
        void OnLoading(List<Action<GameLoading>> actions);

        /// <summary>
        /// 游戏开始
        /// </summary>
        void OnStart();

        /// <summary>
        /// 当前用户登录时传入用户ID和是否新用户
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="newUser"></param>
        void OnSignInUser(string userId, bool newUser);

        /// <summary>
        /// 游戏过程产生的信息
        /// </summary>
        /// <param name="eventName"></param>
        void LogEvent(string eventName);

        /// <summary>
        /// 当前账号是否已经绑定第三方账号
        /// </summary>
        /// <returns></returns>
        bool IsUserLinked();
        
        /// <summary>
        /// 获取Firebase配置
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        T GetConfigValue<T>(string key);
    }
}
