/*
 * Model item holding struct data T that implements the nested IData (name, thumbnail, equality
 * with T), with an image button event.
 */
using System;

using UnityEngine;

namespace Studio.View.SubComponents.HomeScreen.Items
{
  public interface IModelItemViewComponent<T> where T : struct, IModelItemViewComponent<T>.IData
  {
    public interface IData : IEquatable<T>
    {
      string Name { get; set; }
      Texture Thumbnail { get; set; }
    }

    T Data { get; set; }
    event Action ImageButtonPressed;
  }
}
