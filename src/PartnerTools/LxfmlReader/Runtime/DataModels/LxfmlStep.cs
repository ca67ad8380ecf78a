/*
 * Building steps form a recursive tree, because a step's sub-builds hold their own step lists,
 * which can nest again. LxfmlSteps only wraps a top-level list of steps.
 */
using System;
using System.Collections.Generic;
using PartnerTools.LxfmlReader.Runtime.Utils;

namespace PartnerTools.LxfmlReader.Runtime.DataModels
{
    public class LxfmlStep
    {
        public Guid Uuid { get; set; }
        /// <summary>
        /// Inputs reference bricks through LxfmlIn, which points at the brick object.
        /// </summary>
        public List<LxfmlIn> Ins { get; set; } = new List<LxfmlIn>();
        public List<LxfmlSubBuild> SubBuilds { get; set; } = new List<LxfmlSubBuild>();
    }

    public class LxfmlSteps
    {
        public List<LxfmlStep> Steps { get; set; } = new List<LxfmlStep>();
    }

    public class LxfmlSubBuild
    {
        public Guid Uuid { get; set; }
        public List<LxfmlStep> Steps { get; set; } = new List<LxfmlStep>();
    }
}
