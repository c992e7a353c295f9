/*
 * Wraps calls to the share server, each through a fresh service from ShareClient.NewService.
 * LoginUser reports why a login failed. The other methods go through Call, which logs exceptions
 * and returns false or null, so their callers cannot tell a server error from a negative answer.
 */
using SollaDex.Common;
using System;

namespace SollaDex.UserManagement
{
    /// <summary>
    /// Accounts and camera activation on the SollaDex share server (IShareService).
    /// </summary>
    public static class ShareDBHelper
    {
        /// <summary>
        /// res stays empty on success; otherwise it tells apart a connection failure, an unknown
        /// user and a wrong password, checked in that order.
        /// </summary>
        public static bool LoginUser(string user, string pw, out string res)
        {
            res = "";
            UserEntity entity;
            try
            {
                entity = ShareClient.NewService().SelectUser(user);
            }
            catch (Exception ex)
            {
                Log.Error("登录失败：" + ex.Message);
                res = "连接服务器失败";
                return false;
            }
            if (entity == null)
            {
                res = "用户名不存在";
                return false;
            }
            if (entity.Password != pw)
            {
                res = "密码错误";
                return false;
            }
            return true;
        }

        public static bool CheckUser(string user)
        {
            // Returns false both when the user is missing and when the server cannot be reached.
            return Call(s => s.SelectUser(user) != null);
        }

        public static bool RegisterUser(string user, string pw)
        {
            return Call(s => s.InsertUser(new UserEntity { UserName = user, Password = pw }));
        }

        public static bool ModifiyPW(string user, string pw)
        {
            return Call(s => s.UpdateUser(new UserEntity { UserName = user, Password = pw }));
        }

        public static DeviceEntity GetUserDevice(string sn)
        {
            return Call(s => s.SelectDevice(sn));
        }

        /// <summary>
        /// Records the owner's details and the activation on the server; entity is the record read
        /// back afterwards (null if the camera is not known there).
        /// </summary>
        public static bool CameraActive(string sn, string company, string user, string phone, string supplier, out DeviceEntity entity)
        {
            DeviceEntity device = null;
            // device is captured by the lambda so the record read inside it reaches the caller,
            // though Call returns only the bool.
            bool ok = Call(s =>
            {
                device = s.SelectDevice(sn);
                if (device == null)
                {
                    return false;
                }
                device.Company = company;
                device.User = user;
                device.Phone = phone;
                device.Supplier = supplier;
                device.Activated = 1;
                device.ActivationTime = DateTime.Now;
                bool updated = s.UpdateDevice(device);
                // Reading again after the update makes entity show what the server stored; if the
                // update throws, entity keeps the locally edited copy and the result is false.
                device = s.SelectDevice(sn);
                return updated;
            });
            entity = device;
            return ok;
        }

        /// <summary>
        /// default(T) is false for bool results and null for entities.
        /// </summary>
        private static T Call<T>(Func<IShareService, T> func)
        {
            try
            {
                return func(ShareClient.NewService());
            }
            catch (Exception ex)
            {
                Log.Error("服务器访问失败：" + ex.Message);
                return default(T);
            }
        }
    }
}
