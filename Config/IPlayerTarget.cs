namespace Config
{
  /// <summary>
  ///     任务与成就目标的标记接口
  /// </summary>
  public interface IPlayerTarget
  {
  }
}
