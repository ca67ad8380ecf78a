/*
 * Sets the invariant culture on the current thread and as the default for new threads, so parsing
 * and formatting ignore the machine locale.
 */
using System.Globalization;
using System.Threading;
using UnityEngine;

public class ConfigureGlobalizationCultureInfo : MonoBehaviour
{
    private void Awake()
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
    }
}
