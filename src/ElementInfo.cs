/// <summary>
/// Holds four string fields for one element; ToString joins them in declared order with single
/// spaces.
/// </summary>
public class ElementInfo
{
    public string elementId { get; set; }
    public string blItemNo { get; set; }
    public string blColorCode { get; set; }
    public string weight { get; set; }

    public override string ToString()
    {
        return elementId + " " + blItemNo + " " + blColorCode + " " + weight;
    }
}
