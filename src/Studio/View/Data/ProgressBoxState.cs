namespace Studio.View.Data
{
  /// <summary>
  /// WaitToInstantiate is the default value and comes before Show.
  /// </summary>
  public enum ProgressBoxState
  {
    WaitToInstantiate,
    Show,
    Abort,
    Completed,

    // Names the 018 progress box uses for the same states: waiting out the show delay
    // (Initializing), shown and working (Updating, working), done (Complete).
    Initializing = WaitToInstantiate,
    Updating = Show,
    working = Show,
    Complete = Completed
  }
}
