using System;

namespace AnimateItMobile.Core
{
    /// <summary>
    /// Names one clip of one project.
    /// </summary>
    public class ClipRef
    {
        public Guid ProjectId { get; private set; }
        public int ClipId { get; private set; }

        public ClipRef(Guid projectId, int clipId)
        {
            ProjectId = projectId;
            ClipId = clipId;
        }
    }
}
