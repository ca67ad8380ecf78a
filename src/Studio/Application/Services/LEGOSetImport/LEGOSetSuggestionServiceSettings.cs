using UnityEngine;

namespace Studio.Application.Services.LEGOSetImport
{
    public class LEGOSetSuggestionServiceSettings : ScriptableObject, ILEGOSetSuggestionServiceSettings
    {
        /// <summary>
        /// Values are set in the Unity inspector; these defaults apply only to newly created
        /// assets.
        /// </summary>
        public int ChunkSize => _chunkSize;
        public int WantedItemsToShow => _wantedItemsToShow;
        public int CollectionItemsToShow => _collectionItemsToShow;
        public int TotalItemsToShow => _totalItemsToShow;

        [SerializeField]
        private int _chunkSize = 20;

        [SerializeField]
        private int _wantedItemsToShow = 2;

        [SerializeField]
        private int _collectionItemsToShow = 2;
        
        /// <summary>
        /// Should be at least wanted plus collection counts, or recommendations get no room.
        /// </summary>
        [SerializeField]
        private int _totalItemsToShow = 6;
        
        /// <summary>
        /// Minimum ratio of parts that are not-missing to be considered a suggestion. This can be for example 0.95 (95%).
        /// </summary>
        [SerializeField]
        [Range(0f, 1f)]
        private float _minPartNotMissingRatio = 0.95f;
        
        /// <summary>
        /// Minimum ratio of parts that are not-missing to be considered a suggestion.
        /// </summary>
        public float MinPartNotMissingRatio => _minPartNotMissingRatio;
    }
}
