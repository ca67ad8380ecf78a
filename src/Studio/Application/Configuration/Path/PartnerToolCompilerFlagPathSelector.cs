/*
 * A Unity path asset holding two nested path assets that are edited inline; its Path resolves
 * through the community asset and gives an empty string when that reference is unset, using
 * Unity's object truth test.
 */
using System.IO;
using Beltarel.Core;
using Studio.Application.Services.Info;
using Studio.Common.Path;
using UnityEngine;
using Zenject;

namespace Studio.Application.Configuration.Path
{
    [CreateAssetMenu( menuName = "Studio/Path/FeatureSetPathSelector")]
    public class PartnerToolCompilerFlagPathSelector : DynamicPathBase
    {
        [SerializeField, Expandable(false, "Studio/Data/Path", true, true)]
        private DynamicPathBase _pathForCommunity;
        [SerializeField, Expandable(false, "Studio/Data/Path", true, true)]
        private DynamicPathBase _pathForPartner;
        
        public override string Path => _pathForCommunity ? _pathForCommunity.Path : string.Empty;
    }
}
