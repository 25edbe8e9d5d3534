/*
 * A weighted entry that carries a float range, whose Random returns a value between min and max
 * from UnityEngine.Random.Range.
 */
using System;


namespace Config
{
  [Serializable]
  public struct MinMaxWeight : IWeight
  {
    public float weight;
    public float min;
    public float max;

    public float GetWeight
    {
      get { return weight; }
    }

    public float Random()
    {
      return UnityEngine.Random.Range(min, max);
    }
  }
}
