/*
 * Declares an empty MonoBehaviour in the palette namespace, with no fields or behaviour.
 */
using Studio.Application;
using Studio.Application.Actions;
using Studio.DataModel;
using Studio.DataModel.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Services.Palette
{
    public class BottomPanel_Title : MonoBehaviour
    {
    }
}
