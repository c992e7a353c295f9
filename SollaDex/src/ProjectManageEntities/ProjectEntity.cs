/*
 * A project record with name, type, address and description; CreatedTime is required, while
 * UpdatedTime is nullable and may stay unset.
 */
using System;

namespace SollaDex.ProjectManageEntities
{
    public class ProjectEntity
    {
        public int Id { get; set; }
        public string ProjectName { get; set; }
        public string ProjectType { get; set; }
        public string ProjectAddress { get; set; }
        public string Description { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime? UpdatedTime { get; set; }
    }
}
