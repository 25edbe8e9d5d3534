namespace GameCode.Data
{
    /// <summary>
    /// A pet that can be placed at an encoded location and can cast skills there.
    /// </summary>
    public interface IDeploy : ISkillCaster
    {
        bool IsDeployed { get; }
        int DeployedLocation { get; }

        /// <summary>
        /// 归还部署位置
        /// </summary>
        void ReturnDeploy();
        /// <summary>
        /// 能否部署
        /// </summary>
        bool CanDeploy();
        /// <summary>
        /// 部署宠物
        /// </summary>
        /// <param name="location">部属地点[场景类型:只允许现实,游戏,休息区|场景号:-1是野生宠物场景|部位](需要用Deploy方法拆分)</param>
        void Deploy(int location);
    }
}
