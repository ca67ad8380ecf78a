/*
 * Analytics consent dialog. Its Zenject factory takes no arguments, so the consent state is
 * assigned afterwards through the settable Data property. Submitted delivers a Result with the
 * chosen opt-in state and whether stored data should be deleted.
 */
using System;

using Studio.UI;

using Zenject;

namespace Studio.View.Dialogs
{
  public interface IUnityAnalyticsConsentView : IView
  {
    public struct InitializationData : IEquatable<InitializationData>
    {
      public bool IsOptedIn { get; set; }
      public bool HasPreviouslyConfirmed { get; set; }
      public bool HasPreviouslyTrackedData { get; set; }

      /// <summary>
      /// Equal only when all three flags match. GetHashCode combines the same three flags, so equal
      /// values hash alike.
      /// </summary>
      public bool Equals(InitializationData other)
      {
        return
          IsOptedIn == other.IsOptedIn &&
          HasPreviouslyConfirmed == other.HasPreviouslyConfirmed &&
          HasPreviouslyTrackedData == other.HasPreviouslyTrackedData;
      }

      public override bool Equals(object obj)
      {
        return obj is InitializationData other && Equals(other);
      }

      public override int GetHashCode()
      {
        return System.HashCode.Combine(IsOptedIn, HasPreviouslyConfirmed, HasPreviouslyTrackedData);
      }
    }

    public struct Result : IEquatable<Result>
    {
      public bool IsOptedIn { get; set; }
      public bool DeleteData { get; set; }

      /// <summary>
      /// Equal when both the opt-in and the delete flags match; the hash uses the same two.
      /// </summary>
      public bool Equals(Result other)
      {
        return IsOptedIn == other.IsOptedIn && DeleteData == other.DeleteData;
      }

      public override bool Equals(object obj)
      {
        return obj is Result other && Equals(other);
      }

      public override int GetHashCode()
      {
        return System.HashCode.Combine(IsOptedIn, DeleteData);
      }
    }

    public class Factory : PlaceholderFactory<IUnityAnalyticsConsentView>
    {
    }

    InitializationData Data { get; set; }
    event Action<Result> Submitted;
  }
}
