// Stand-in for the SollaDex user database of MivaLia (QX) accounts and balances, which the real
// QXDBHelper reached on the vendor's server. Each account list is a JSON file in CloudStore.Folder/qxdb.
// Billing: balances are kept in memory, only what was inserted in this run (FunctionPage inserts 0);
// no file is read for them and nothing here adds credit.
using SollaDex.Common.QXData;
using SollaDex.MivaLia.API;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SollaDex.UserManagement
{
    public static class QXDBHelper
    {
        private static readonly List<FiguresEntity> figuresList = new List<FiguresEntity>();

        public static bool IsExistUsers(string loginName, long subUserId)
        {
            lock (CloudStore.Gate)
            {
                return CloudStore.Load<QXUsersEntity>(Path.Combine("qxdb", "QXUsers.json")).Exists(o => o.loginName == loginName && o.subUserId == subUserId);
            }
        }

        public static bool InsertUsers(UsersEntity entity) { return Insert("Users", entity); }

        public static bool InsertQXUsers(QXUsersEntity entity) { return Insert("QXUsers", entity); }

        public static bool InsertShareUsers(ShareUsersEntity entity) { return Insert("ShareUsers", entity); }

        public static bool InserFigures(FiguresEntity entity)
        {
            lock (CloudStore.Gate)
            {
                entity.ID = figuresList.Count + 1;
                figuresList.Add(entity);
                return true;
            }
        }

        /// <summary>
        /// The latest balance of the QX user linked to this SollaDex user; false when there is none.
        /// </summary>
        public static bool SelectFigures(string userName, out double fig)
        {
            fig = 0;
            lock (CloudStore.Gate)
            {
                UsersEntity user = CloudStore.Load<UsersEntity>(Path.Combine("qxdb", "Users.json")).LastOrDefault(o => o.ShareUserName == userName);
                FiguresEntity figures = user == null ? null : figuresList.LastOrDefault(o => o.QXUserId == user.QXUserID);
                if (figures == null)
                {
                    return false;
                }
                fig = figures.Total;
                return true;
            }
        }

        /// <summary>
        /// Appends the entity with the next ID of its table.
        /// </summary>
        private static bool Insert<T>(string table, T entity)
        {
            lock (CloudStore.Gate)
            {
                string name = Path.Combine("qxdb", table + ".json");
                List<T> list = CloudStore.Load<T>(name);
                PropertyInfo id = typeof(T).GetProperty("ID");
                id.SetValue(entity, list.Count == 0 ? 1L : list.Max(o => (long)id.GetValue(o)) + 1);
                list.Add(entity);
                CloudStore.Save(name, list);
                return true;
            }
        }
    }
}
