// Stand-in for the NGUI asset's UISlider, written from the program's calls: a progress bar the user drags.
public class UISlider : UIProgressBar
{
}
