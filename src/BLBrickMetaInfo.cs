/*
 * Holds a brick's available colors and weight; IsNeedToUpdate is true once LastUpdatedTime is more
 * than six days back.
 */
using System;

public class BLBrickMetaInfo
{
    public BLBrickColorInfo[] AvailableColors { get; set; }
    public double Weight { get; set; }
    public DateTime LastUpdatedTime { get; set; }
    public bool IsNeedToUpdate => (DateTime.Now - LastUpdatedTime).TotalDays > 6;
}
