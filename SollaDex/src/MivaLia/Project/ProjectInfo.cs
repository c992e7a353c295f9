/*
 * Holds a project's identity, timestamps and flights. Init replaces the flight list and recomputes
 * flightCount and PhotoCount from it.
 */
using SollaDex.Helper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SollaDex.MivaLia.Project
{
    /// <summary>
    /// 项目信息
    /// </summary>
    public class ProjectInfo
    {
        /// <summary>
        /// 项目Id
        /// </summary>
        public string projectId { get; set; }

        /// <summary>
        /// 项目名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime ModifyTime { get; set; }

        /// <summary>
        /// 架次数量
        /// </summary>
        public int flightCount { get; set; }

        /// <summary>
        /// 影像数量
        /// </summary>
        public int PhotoCount { get; set; }

        /// <summary>
        /// 架次列表 
        /// </summary>
        public List<FlightInfo> flightInfos { get; set; }

        /// <summary>
        /// 架次路径集
        /// </summary>

        public string[] flightPaths { get; set; }

        public EnumHelper.ProjectType projectType { get; set; }

        public ProjectInfo(string id,string n)
        {
            projectId = id;
            name = n;
        }

        /// <summary>
        /// 生成架次列表
        /// </summary>
        /// <param name="list"></param>
        public void Init(List<FlightInfo> list)
        {
            flightInfos = new List<FlightInfo>();
            // For a null or empty list, flightInfos is left empty, but flightCount and PhotoCount
            // keep their previous values.
            if (list!=null&& list.Count>0)
            {
                foreach (var item in list)
                {
                        // FlightInfo does not override Equals, so Contains compares references.
                        // The same instance passed twice is added once, but two FlightInfo objects
                        // for the same folder are both kept.
                        if (!flightInfos.Contains(item))
                        {
                            flightInfos.Add(item);
                        }
                    }
                this.flightCount = flightInfos.Count();
                // Sums each flight's PhotoCount, which is 0 for a flight whose image scan failed.
                this.PhotoCount = flightInfos.Sum(o => o.PhotoCount);
            }
        }
    }
}
