/*
 * Stores and edits project, worker and device rows through ProjectManageDataContext, then loads
 * them through the view models' list commands. Each test copies the shipped other/ShareManage.db
 * into its own temp folder and works only on that copy. Separate contexts are opened for writing
 * and reading, so the reads come from the database file and not from a context's tracked objects.
 */
using System;
using System.IO;
using System.Linq;
using SollaDex.ProjectManageEntities;
using SollaDex.ViewModel;
using Xunit;

namespace SollaDex.Tests
{
    public class ProjectManageDbTests
    {
        [Fact]
        public void ProjectWorkerAndDeviceAreSavedAndEditsKept()
        {
            var db = Path.Combine(TestData.NewFolder(), "ShareManage.db");
            // Working on a copy leaves the shipped database untouched and gives each test an empty
            // start.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "other", "ShareManage.db"), db);
            var conn = "Data Source=" + db;
            var project = new ProjectEntity { ProjectName = "p1", ProjectType = "t", ProjectAddress = "a", Description = "d", CreatedTime = DateTime.Now, UpdatedTime = DateTime.Now };
            var user = new UserEntity { UserName = "w1", UserRole = "pilot", GroupName = "g", CameraSn = "C1", DroneSn = "D1", JoinTime = new DateTime(2024, 5, 6, 7, 8, 9), CreatedTime = DateTime.Now };
            using (var ctx = new ProjectManageDataContext(conn))
            {
                ctx.Projects.Add(project);
                ctx.Users.Add(user);
                // Saving the user first gives user.Id a value, which the device row then stores as
                // its UserId.
                ctx.SaveChanges();
                ctx.Devices.Add(new DeviceEntity { CameraModel = "M", CameraSn = "C1", DroneModel = "X", UserId = user.Id });
                ctx.SaveChanges();
            }
            Assert.True(project.Id > 0);
            // A new context, so Find reads the saved row instead of the object tracked by the
            // first context.
            using (var ctx = new ProjectManageDataContext(conn))
            {
                var p = ctx.Projects.Find(project.Id);
                Assert.Equal("d", p.Description);
                p.ProjectName = "renamed";
                ctx.SaveChanges();
            }
            using (var ctx = new ProjectManageDataContext(conn))
            {
                // Single needs the copied database to hold no other projects.
                Assert.Equal("renamed", ctx.Projects.Single().ProjectName);
                var w = ctx.Users.Single(x => x.Id == user.Id);
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), w.JoinTime);
                // UpdatedTime was never set, and it reads back as null.
                Assert.Null(w.UpdatedTime);
                Assert.Equal("w1", ctx.Users.Find(ctx.Devices.Single().UserId).UserName);
            }
        }

        [Fact]
        public void ListsReloadedAfterSavingShowProjectsWorkersAndDevices()
        {
            var db = Path.Combine(TestData.NewFolder(), "ShareManage.db");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "other", "ShareManage.db"), db);
            var conn = "Data Source=" + db;
            // Points the context's private static DbPath at the temp copy before the view models
            // load their lists.
            typeof(ProjectManageDataContext).GetField("DbPath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, conn);
            var user = new UserEntity { UserName = "w1", UserRole = "pilot", GroupName = "g", CameraSn = "C1", DroneSn = "D1", JoinTime = DateTime.Now, CreatedTime = DateTime.Now };
            using (var ctx = new ProjectManageDataContext(conn))
            {
                ctx.Projects.Add(new ProjectEntity { ProjectName = "p1", ProjectType = "t", CreatedTime = DateTime.Now });
                ctx.Users.Add(user);
                ctx.SaveChanges();
                ctx.Devices.Add(new DeviceEntity { CameraModel = "M1", CameraSn = "C1", DroneModel = "X", UserId = user.Id });
                // UserId 0 matches no user, which gives the device with an empty User field below.
                ctx.Devices.Add(new DeviceEntity { CameraModel = "M2", CameraSn = "C2", DroneModel = "Y", UserId = 0 });
                ctx.SaveChanges();
            }
            var locator = ViewModelLocator.LocatorInstance();
            // Each LoadedCommand runs as it would when its view loads.
            locator.ProjectsList.LoadedCommand.Execute(null);
            locator.ProjectWorkerManage.LoadedCommand.Execute(null);
            locator.ProjectDeviceManage.LoadedCommand.Execute(null);
            Assert.Equal("p1", locator.ProjectsList.HomeData.Single().ProjectName);
            Assert.Equal("w1", locator.ProjectWorkerManage.WorkerData.Single().Name);
            var devices = locator.ProjectDeviceManage.DeviceData;
            // Indexes count from 1. The device with no matching user shows an empty User, hence
            // the trailing space in "2 M2 ".
            Assert.Equal(new[] { "1 M1 w1", "2 M2 " }, devices.Select(d => d.Index + " " + d.CameraModel + " " + d.User));
        }
    }
}
