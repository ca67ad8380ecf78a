using UnityEngine;

/// <summary>
/// Its Start and Update have empty bodies.
/// </summary>
public class TableContents_Dimension : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    
    }

    // Update is called once per frame
    void Update()
    {

    }
}
