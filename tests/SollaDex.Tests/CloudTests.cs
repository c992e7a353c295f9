using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using SollaDex.Helper;
using SollaDex.MivaLia.API;
using SollaDex.MivaLia.Project;
using SollaDex.MivaLia.RoutePlanning;
using SollaDex.UserManagement;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SollaDex.Tests
{
    public class CloudTests
    {
        readonly string dir = TestData.NewFolder();

        public CloudTests()
        {
            CloudStore.Folder = Path.Combine(dir, "cloud");
        }

        static APIHelper SignIn()
        {
            QXUserGet user = APIHelper.GetQxUser(new QXUserPost { loginName = "13800000000" }, out CookieContainer cookies);
            Assert.Equal(200, user.code);
            return new APIHelper(user.data.token, cookies);
        }

        [Fact]
        public void ACreatedProjectIsListed()
        {
            SignIn();
            APIHelper.returnCreateProject created = APIHelper.Instance.CreateProject("测区A");
            Assert.Equal(200, created.code);

            APIHelper.GetProjectInfo.ListInfo item = APIHelper.Instance.GetProjectList().data.items.Single(o => o.id == created.data);
            Assert.Equal("测区A", item.name);
            Assert.Equal(EnumHelper.ProjectType.NEW, (EnumHelper.ProjectType)Enum.Parse(typeof(EnumHelper.ProjectType), item.uploadStatus));
        }

        [Fact]
        public void AnUploadedFlightLandsWhole()
        {
            APIHelper api = SignIn();
            string projectId = api.CreateProject("F").data;
            var images = new List<ImageDetail>();
            foreach (string camera in new[] { "left", "right" })
            {
                Directory.CreateDirectory(Path.Combine(dir, "F01", camera));
                for (int i = 0; i < 3; i++)
                    images.Add(new ImageDetail(projectId, new FileInfo(TestData.JpegFile(Path.Combine(dir, "F01", camera), $"DSC{i:D5}.JPG", 16 + i))));
            }
            var pos = new POSInfo
            {
                posList = images.Select(o => new PhotoInfo { photoFileName = o.name, x0 = 30.5, y0 = 114.3, z0 = 120 }).ToArray(),
                photoGroupList = new[] { new PhotoGroup { groupPath = "../left" }, new PhotoGroup { groupPath = "../right" } },
                crsId = "4326",
                projectId = projectId
            };

            Assert.Equal(200, api.InitUpload(projectId, images).code);
            foreach (ImageDetail image in images)
                Assert.Equal(200, api.PhotosUpload(image).code);
            Assert.Equal(200, api.CompleteUpload(projectId).code);
            Assert.Equal(200, api.POSUpload(pos).code);

            APIHelper.CheckUploadInfo progress = api.CheckUpload(projectId).data;
            Assert.Equal("6", progress.total);
            Assert.Equal("6", progress.current);
            foreach (ImageDetail image in images)
            {
                string landed = Path.Combine(CloudStore.Folder, "projects", projectId, "photos", "F01", Path.GetFileName(image.pathName), image.name);
                Assert.Equal(File.ReadAllBytes(image.fullName), File.ReadAllBytes(landed));
            }
            Assert.Equal("UPLOADCOMPLETE", api.GetProjectList().data.items.Single(o => o.id == projectId).uploadStatus);
            Assert.Single(Directory.GetFiles(Path.Combine(CloudStore.Folder, "projects", projectId, "pos")));
        }

        [Fact]
        public void ControlPointsAreParsedFromAFile()
        {
            string path = Path.Combine(dir, "gcp.txt");
            File.WriteAllLines(path, new[] { "name,lon,lat,h", "G1,114.30,30.50,21.5", "", "G2,114.31,30.51,22.0" });
            // As UploadPage sets it for the first field order "name, longitude, latitude, height".
            var parser = new PointFileParser(path) { SplitChars = new[] { ',' }, IgnoreLineCount = 1, PointStyle = (PointStyle)0, Coordinate = EnumHelper.Coordinate.WGS84 };
            parser.ParseFile();
            List<PointInfo> points = parser.GetPointInfos();

            Assert.Equal(new[] { "G1", "G2" }, points.Select(o => o.name));
            // The grid shows longitude from y0 and latitude from x0.
            Assert.Equal(114.31, points[1].y0);
            Assert.Equal(30.51, points[1].x0);
            Assert.Equal(22.0, points[1].z0);
        }

        [Fact]
        public void UploadedControlPointsAreKeptWithTheProject()
        {
            APIHelper api = SignIn();
            string projectId = api.CreateProject("G").data;
            string path = Path.Combine(dir, "gcp.txt");
            File.WriteAllLines(path, new[] { "G1 114.30 30.50 21.5", "G2 114.31 30.51 22.0" });
            // As UploadPage sends them: its default separator (space) and coordinate system (CGCS2000).
            var parser = new PointFileParser(path) { IgnoreLineCount = 0, Coordinate = EnumHelper.Coordinate.CGCS2000 };
            parser.ParseFile();
            Assert.Equal(200, api.GCPUpload(new GCPInfo(projectId, (int)parser.Coordinate) { gcpList = parser.GetPointInfos().ToArray() }).code);

            JObject kept = JObject.Parse(File.ReadAllText(Path.Combine(CloudStore.Folder, "projects", projectId, "gcp.json")));
            Assert.Equal("4490", (string)kept["crsId"]);
            Assert.Equal(new[] { "G1", "G2" }, kept["gcpList"].Select(o => (string)o["name"]));
            Assert.Equal(30.51, (double)kept["gcpList"][1]["x0"]);
        }
    }
}
