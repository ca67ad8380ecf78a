/*
 * Loads the cloud build manifest text asset from Resources, if one exists, and deserializes it
 * into a string-keyed dictionary. The accessors read the branch and commit entries from it, and
 * HasManifest tells callers whether anything was loaded.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Script.PartnerTool.DebugInfo
{
    public class CloudBuildManifest
    {
        private Dictionary<string, object> _cloudBuildManifest;

        public bool HasManifest => _cloudBuildManifest != null;

        public CloudBuildManifest()
        {
            _cloudBuildManifest = null;

            var manifestFile = Resources.Load<TextAsset>("UnityCloudBuildManifest.json");
            if (manifestFile != null)
            {
                _cloudBuildManifest =
                    JsonConvert.DeserializeObject<Dictionary<string, object>>(manifestFile.text);
            }
        }

        public string PrettyBranchName()
        {
            // When no manifest was loaded, or the value is empty, the label shows "N/A".
            var branch = _cloudBuildManifest?["scmBranch"]?.ToString();
            return "Branch name: " + (string.IsNullOrEmpty(branch) ? "N/A" : branch);
        }
        
        public string BranchName()
        {
            // Returns null when no manifest was loaded.
            return  _cloudBuildManifest?["scmBranch"].ToString();
        }
        
        public string PrettyCommitId()
        {
            var commitID = _cloudBuildManifest?["scmCommitId"]?.ToString();
            return "Commit ID: " + (string.IsNullOrEmpty(commitID) ? "N/A" : commitID);
        }
    }
}
