/*
 * Plain data for one list entry: lookup id, name and brick count.
 */
using System;

namespace PartnerTool.UI.SelectionSets {
    public class SelectionSetsViewModel {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public int BrickCount { get; set; }
    }
}
