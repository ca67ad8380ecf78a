/*
 * Stores whether the snail tutorial has been completed as one boolean preference asset. Data and
 * DefaultData convert it to and from TutorialConfigurationData.
 */
using Beltarel.Core;
using Studio.DataModel.Preferences.Data;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Studio.Application.Preferences
{
    /// <summary>
    /// The asset menu entry and default file name use TutorialConfiguration, while the class and
    /// Key use TutorialState.
    /// </summary>
    [CreateAssetMenu(fileName = "TutorialConfiguration", menuName = "Studio/Preferences/TutorialConfiguration")]
    public class TutorialState : ScriptableObject, ITutorialState
    {
        private const string k_AssetSaveLocation = "/Data/Preferences/TutorialConfiguration";

        /// <summary>
        /// Must reference an asset implementing IPreference&lt;bool&gt;; otherwise
        /// CompletedSnailTutorial throws InvalidCastException on access.
        /// </summary>
        [SerializeField]
        [Expandable(false, "/Data/Preferences/TutorialConfiguration", true, false, new[] { typeof(IPreference<bool>) })]
        private ScriptableObject _completedSnailTutorial;

        public IPreference<bool> CompletedSnailTutorial => (IPreference<bool>)_completedSnailTutorial;

        public TutorialConfigurationData Data
        {
            get
            {
                return new TutorialConfigurationData
                {
                    CompletedSnailTutorial = CompletedSnailTutorial.Value
                };
            }
            set
            {
                CompletedSnailTutorial.Value = value.CompletedSnailTutorial;
            }
        }

        public TutorialConfigurationData DefaultData
        {
            get
            {
                // Assigning this snapshot to Data sets CompletedSnailTutorial back to its
                // preference's DefaultValue.
                return new TutorialConfigurationData
                {
                    CompletedSnailTutorial = CompletedSnailTutorial.DefaultValue
                };
            }
        }

        public string Key => "Script.Preference.TutorialState";
    }
}
