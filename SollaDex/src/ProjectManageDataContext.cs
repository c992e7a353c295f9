/*
 * Entity Framework context over a SQLite database, with four entity sets and the DbConfiguration
 * named in the attribute.
 */
using System.Data.Entity;
using System.Data.SQLite;
using System.IO;

using SollaDex.ProjectManageEntities;

namespace SollaDex
{
    [DbConfigurationType(typeof(ProjectManageDbConfiguration))]
    public class ProjectManageDataContext : DbContext
    {
        /// <summary>
        /// The default connection string is relative to the working directory. Passing false means
        /// the context does not own the SQLiteConnection and will not dispose it.
        /// </summary>
        public ProjectManageDataContext(string connString = "data source=other\\ShareManage.db")
            : base(new SQLiteConnection(connString), false)
        {
        }

        public DbSet<UserEntity> Users { get; set; }
        public DbSet<ProjectEntity> Projects { get; set; }
        public DbSet<DeviceEntity> Devices { get; set; }
        public DbSet<ProjectUserEntity> ProjectUsers { get; set; }

        /// <summary>
        /// Points to a database under the local application data folder. DbPath wraps it as a
        /// connection string separate from the constructor's default.
        /// </summary>
        internal static string path =
            Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                "SDM", "ShareManage.db");
        internal static string DbPath = "Data Source=" + path;
    }
}
