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
    Completed
  }
}
