/*
 * Converts a tree of model outline groups into configuration builds with the same nesting.
 * GetGroupConfiguration wraps the top-level result in an LxfmlConfiguration, and
 * GroupsToConfigurationGroups recurses into each group's Children.
 */
using System;
using System.Collections.Generic;
using PartnerTools.LxfmlReader.Runtime.DataModels;

namespace PartnerTools.LxfmlReader.Runtime.Utils
{
    public static class ConfigGroupsUtility
    {
        public static LxfmlConfiguration GetGroupConfiguration(IReadOnlyCollection<LxfmlModelOutlineGroup> rootGroups)
        {
            var configurationGroups = GroupsToConfigurationGroups(rootGroups);
            return new LxfmlConfiguration()
            {
                Builds = configurationGroups
            };
        }

        private static List<LxfmlConfiguration.Build> GroupsToConfigurationGroups(IReadOnlyCollection<LxfmlModelOutlineGroup> rootGroups)
        {
            var configurationGroups = new List<LxfmlConfiguration.Build>();
            
            foreach (var rootGroup in rootGroups)
            {
                // Each build gets a fresh random Uuid, so converting the same groups twice gives
                // different ids; the name and bricks come from the group.
                var configurationGroup = new LxfmlConfiguration.Build()
                {
                    Uuid = Guid.NewGuid(),
                    Name = rootGroup.Name,
                    Bricks = rootGroup.Bricks
                };

                // Add the new build to the configuration groups
                configurationGroups.Add(configurationGroup);
                
                // recurse over all the inner builds
                List<LxfmlConfiguration.Build> innerConfigurationBuilds = new List<LxfmlConfiguration.Build>();
                // Null or empty Children give an empty Builds list rather than null, so every
                // build's Builds can be enumerated.
                if (rootGroup.Children != null && rootGroup.Children.Count > 0)
                {
                    innerConfigurationBuilds = GroupsToConfigurationGroups(rootGroup.Children);
                }
                configurationGroup.Builds = innerConfigurationBuilds;
            }

            return configurationGroups;
        }
    }
}
