// Stand-in for the MivaLia (QX FindPixel) cloud API client: sign-in of the sub-account, projects,
// upload of photos and POS. Accounts and projects are JSON files in CloudStore.Folder; uploaded
// photos land in CloudStore.Folder/projects/<id>/photos/<flight>/<camera>/, POS in .../pos/,
// control points in .../gcp.json.
using SollaDex.Helper;
using SollaDex.MivaLia.Project;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace SollaDex.MivaLia.API
{
    public class BaseReturn
    {
        public int code { get; set; }

        public string msg { get; set; } = "";
    }

    public class APIHelper
    {
        public static APIHelper Instance { get; private set; }

        public static string questUrl = "http://127.0.0.1/";

        public string token { get; set; }

        public CookieContainer myCookieContainer { get; set; }

        public APIHelper(string token, CookieContainer cookieContainer)
        {
            this.token = token;
            myCookieContainer = cookieContainer;
            Instance = this;
        }

        /// <summary>
        /// Signs the sub-account in, opening it on first use; the token also goes into the cookies.
        /// </summary>
        public static QXUserGet GetQxUser(QXUserPost user, out CookieContainer cookies)
        {
            cookies = null;
            if (string.IsNullOrEmpty(user.loginName))
            {
                return new QXUserGet { code = 400, msg = "loginName不能为空" };
            }
            QxAccount account;
            try
            {
                lock (CloudStore.Gate)
                {
                    List<QxAccount> accounts = CloudStore.Load<QxAccount>("qxaccounts.json");
                    account = accounts.FirstOrDefault(o => o.loginName == user.loginName);
                    if (account == null)
                    {
                        account = new QxAccount
                        {
                            loginName = user.loginName,
                            subUserId = accounts.Count == 0 ? 1 : accounts.Max(o => o.subUserId) + 1,
                            token = Guid.NewGuid().ToString("N"),
                            subUserName = user.loginName,
                            subUserSuffix = user.masterUserName
                        };
                        accounts.Add(account);
                        CloudStore.Save("qxaccounts.json", accounts);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("MivaLia：" + ex.Message);
                return null;
            }
            cookies = new CookieContainer();
            cookies.Add(new Uri(questUrl), new Cookie("token", account.token));
            return new QXUserGet { code = 200, msg = "success", data = account };
        }

        public returnCreateProject CreateProject(string name)
        {
            return Run<returnCreateProject>(account =>
            {
                List<CloudProject> projects = CloudStore.Load<CloudProject>("projects.json");
                string now = Now();
                CloudProject project = new CloudProject { id = Guid.NewGuid().ToString("N"), name = name, owner = account.subUserId, uploadStatus = EnumHelper.ProjectType.NEW.ToString(), gmtCreate = now, gmtModified = now };
                projects.Add(project);
                CloudStore.Save("projects.json", projects);
                return new returnCreateProject { code = 200, data = project.id };
            });
        }

        public returnGetProjectList GetProjectList()
        {
            return Run<returnGetProjectList>(account => new returnGetProjectList
            {
                code = 200,
                data = new GetProjectInfo { items = CloudStore.Load<CloudProject>("projects.json").Where(o => o.owner == account.subUserId).ToArray<GetProjectInfo.ListInfo>() }
            });
        }

        public returnCheckUpload CheckUpload(string projectId)
        {
            return Project<returnCheckUpload>(projectId, (p, dir) => new returnCheckUpload
            {
                code = 200,
                data = new CheckUploadInfo { total = p.photos.Count.ToString(), current = p.photos.Count(o => o.gmtUploaded != null).ToString(), list = p.photos.ToArray() }
            });
        }

        /// <summary>
        /// Registers the photos to come, in upload order, replacing any earlier registration.
        /// </summary>
        public BaseReturn InitUpload(string projectId, List<ImageDetail> images)
        {
            return Project<BaseReturn>(projectId, (p, dir) =>
            {
                p.photos = images.Select(o => new CheckUploadInfo.UploadPhotoInfo { fileName = o.fullName }).ToList();
                p.uploadStatus = EnumHelper.ProjectType.UPLOADING.ToString();
                return new BaseReturn { code = 200 };
            });
        }

        /// <summary>
        /// Copies a registered photo into the project and checks it arrived whole by its MD5.
        /// </summary>
        public BaseReturn PhotosUpload(ImageDetail image)
        {
            return Project<BaseReturn>(image.projectId, (p, dir) =>
            {
                CheckUploadInfo.UploadPhotoInfo photo = p.photos.FirstOrDefault(o => o.fileName == image.fullName);
                if (photo == null)
                {
                    return new BaseReturn { code = 404, msg = "照片未登记：" + image.fullName };
                }
                DirectoryInfo camera = new FileInfo(image.fullName).Directory;
                string target = Path.Combine(dir, "photos", camera.Parent.Name, camera.Name, image.name);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(image.fullName, target, true);
                if (ImageDetail.getMD5ByHashAlgorithm(target) != image.fileMD5)
                {
                    return new BaseReturn { code = 500, msg = "MD5校验失败：" + image.name };
                }
                photo.gmtUploaded = Now();
                return new BaseReturn { code = 200 };
            });
        }

        public BaseReturn CompleteUpload(string projectId)
        {
            return Project<BaseReturn>(projectId, (p, dir) =>
            {
                int missing = p.photos.Count(o => o.gmtUploaded == null);
                p.uploadStatus = (missing == 0 ? EnumHelper.ProjectType.UPLOADCOMPLETE : EnumHelper.ProjectType.UPLOADSTOP).ToString();
                return missing == 0 ? new BaseReturn { code = 200 } : new BaseReturn { code = 400, msg = missing + "张照片未上传" };
            });
        }

        public BaseReturn POSUpload(POSInfo pos)
        {
            return Project<BaseReturn>(pos.projectId, (p, dir) =>
            {
                if (pos.posList == null || pos.posList.Length == 0)
                {
                    return new BaseReturn { code = 400, msg = "POS为空" };
                }
                string folder = Path.Combine(dir, "pos");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, (Directory.GetFiles(folder).Length + 1) + ".json"), JsonConvert.SerializeObject(pos, Formatting.Indented));
                return new BaseReturn { code = 200 };
            });
        }

        /// <summary>
        /// Keeps the project's control points in its folder as gcp.json; a new upload replaces them.
        /// </summary>
        public BaseReturn GCPUpload(GCPInfo gcp)
        {
            return Project<BaseReturn>(gcp.projectId, (p, dir) =>
            {
                if (gcp.gcpList == null || gcp.gcpList.Length == 0)
                {
                    return new BaseReturn { code = 400, msg = "控制点为空" };
                }
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "gcp.json"), JsonConvert.SerializeObject(gcp, Formatting.Indented));
                return new BaseReturn { code = 200 };
            });
        }

        private static string Now()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Runs a call for the account of this token; null (as for a lost connection) when it throws.
        /// </summary>
        private T Run<T>(Func<QxAccount, T> call) where T : BaseReturn, new()
        {
            try
            {
                lock (CloudStore.Gate)
                {
                    QxAccount account = CloudStore.Load<QxAccount>("qxaccounts.json").FirstOrDefault(o => o.token == token);
                    return account == null ? new T { code = 401, msg = "token无效" } : call(account);
                }
            }
            catch (Exception ex)
            {
                Log.Error("MivaLia：" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Runs a call on one of the account's projects and stores the project afterwards.
        /// </summary>
        private T Project<T>(string projectId, Func<CloudProject, string, T> call) where T : BaseReturn, new()
        {
            return Run<T>(account =>
            {
                List<CloudProject> projects = CloudStore.Load<CloudProject>("projects.json");
                CloudProject project = projects.FirstOrDefault(o => o.id == projectId && o.owner == account.subUserId);
                if (project == null)
                {
                    return new T { code = 404, msg = "项目不存在" };
                }
                T result = call(project, Path.Combine(CloudStore.Folder, "projects", project.id));
                project.gmtModified = Now();
                CloudStore.Save("projects.json", projects);
                return result;
            });
        }

        internal class QxAccount : QXUserGet.QXInfo
        {
            public string loginName { get; set; }
        }

        internal class CloudProject : GetProjectInfo.ListInfo
        {
            public long owner { get; set; }

            public List<CheckUploadInfo.UploadPhotoInfo> photos { get; set; } = new List<CheckUploadInfo.UploadPhotoInfo>();
        }

        public class returnCreateProject : BaseReturn
        {
            public string data { get; set; }
        }

        public class returnGetProjectList : BaseReturn
        {
            public GetProjectInfo data { get; set; }
        }

        public class GetProjectInfo
        {
            public ListInfo[] items { get; set; }

            public class ListInfo
            {
                public string id { get; set; }
                public string name { get; set; }
                public string uploadStatus { get; set; }
                public string gmtCreate { get; set; }
                public string gmtModified { get; set; }
            }
        }

        public class returnCheckUpload : BaseReturn
        {
            public CheckUploadInfo data { get; set; }
        }

        public class CheckUploadInfo
        {
            public string total { get; set; }
            public string current { get; set; }
            public UploadPhotoInfo[] list { get; set; }

            public class UploadPhotoInfo
            {
                public string fileName { get; set; }
                public string gmtUploaded { get; set; }
            }
        }
    }
}
