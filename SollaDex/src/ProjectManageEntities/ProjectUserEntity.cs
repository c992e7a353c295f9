/*
 * A record that holds nothing but its integer Id.
 */
namespace SollaDex.ProjectManageEntities
{
    public class ProjectUserEntity
    {
        public int Id { get; set; }
    }
}
