using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace SollaDex
{
    /// <summary>
    /// EF6 set-up in code (there is no App.config): the SQLite provider, and no initializer,
    /// since the database is the shipped other\ShareManage.db.
    /// </summary>
    public class ProjectManageDbConfiguration : DbConfiguration
    {
        public ProjectManageDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(new FactoryResolver());
            SetDatabaseInitializer<ProjectManageDataContext>(null);
        }

        // The netstandard SQLiteConnection does not name its factory.
        private class FactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                if (connection is EntityConnection)
                    return EntityProviderFactory.Instance;
                return connection is SQLiteConnection ? SQLiteFactory.Instance : null;
            }
        }
    }
}
