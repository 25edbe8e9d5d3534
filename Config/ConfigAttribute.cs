/*
 * Marks config classes with load and storage flags. When split is set, FileName gives name_id for
 * each row; for example, name ConfigAd with id 5 gives ConfigAd_5. Otherwise it returns the bare
 * name.
 */
using System;

namespace Config
{
  [AttributeUsage(AttributeTargets.Class)]
  public class ConfigAttribute:Attribute
  {
    public bool preload;
    public bool localized;
    public bool split;
    public bool ignore;


    /// <summary>
    /// 根据当前配置的纪录返回生成的相应文件名
    /// </summary>
    /// <param name="name">配置在Unity中的命名,或者无法拆分时,生成的序列化配置文件名</param>
    /// <param name="id">用以拼接的相应数据的Id</param>
    public string FileName(string name,int id)
    {
      if (!split) return name;
      return name + "_" + id;
    }
  }
}
