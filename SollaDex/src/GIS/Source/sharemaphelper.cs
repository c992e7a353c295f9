/*
 * Holds the one shared map and project control for the whole process, plus an atomic id counter.
 * ShareMap must be set before GotoPosition is called, and before the polygon and route classes add
 * their labels and markers to it.
 */
using GMap.NET;
using SollaDex.GIS.CustomMarkers;
using SollaDex.Model.Mvvm;
using SollaDex.UI.LeftFrame.ProjectManagement;
using System;
using System.Threading;

namespace SollaDex.GIS.Source
{
    public class ShareMapHelper
    {
        private static int id = 10;

        public Map ShareMap { get; set; }
        public ProjectMapControl MapControl { get; set; }

        public static ShareMapHelper Instance = new ShareMapHelper();


        /// <summary>
        /// The counter starts at 10, so the first call returns 11, and concurrent callers each get
        /// a distinct value.
        /// </summary>
        public static int GetIncrementId() //不同方法调用该方法之间会有冲突，故加线程锁
        {
            return Interlocked.Increment(ref id);
        }

        /// <summary>
        /// Moves the centre to the position and raises the zoom to 15 if it is lower; higher zoom
        /// levels are left unchanged.
        /// </summary>
        public void GotoPosition(PointLatLng position)
        {
            if (ShareMap == null)
                throw new Exception("ShareMap is null");

            ShareMap.Position = position;

            if (ShareMap.Zoom < 15)
                ShareMap.Zoom = 15;
        }
    }
}
