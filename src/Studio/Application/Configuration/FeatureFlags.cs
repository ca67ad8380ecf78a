/*
 * Serializable set of enabled optional features. A feature reads as on only if it appears in the
 * stored list, so the default constructor leaves every flag false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Studio.Application.Configuration
{
    [Serializable]
    public class FeatureFlags : IFeatureFlags
    {
        [SerializeField] private List<OptionalFeature> _enabledFeatures;

        public FeatureFlags()
        {
            _enabledFeatures = new List<OptionalFeature>();
        }
        
        public FeatureFlags(params OptionalFeature[] enabledFeatures)
        {
            _enabledFeatures = new List<OptionalFeature>(enabledFeatures);
        }

        /// <summary>
        /// A linear search over the list, so a duplicate entry changes nothing.
        /// </summary>
        public bool GetFlag(OptionalFeature feature) => _enabledFeatures.Contains(feature);
    }
}
