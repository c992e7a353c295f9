/*
 * Reads the current time from a remote time page and converts between DateTime values and
 * Unix-second timestamps. GetNowTime fetches the page through GetHtmltxt, pulls the seconds out
 * with a regex and turns them into local time through GetTime. On any failure it falls back to the
 * machine clock. GetTimeStamp goes the other way, measuring seconds from an epoch set eight hours
 * later, and rounds them into an int.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;

namespace SollaDex
{
    public class TimeUtils
    {

        /// <summary>
        /// 获取指定URL的网页文本
        /// </summary>
        /// <returns></returns>
        public static string GetHtmltxt(string url)
        {
            // Issues a GET and reads the body as UTF-8 whatever charset the server declares.
            // Network and HTTP error statuses surface to the caller as WebException.
            var webRequest = WebRequest.Create(url);
            webRequest.Method = "GET";

            string responseStr;
            Stream strtemp = ((HttpWebResponse)webRequest.GetResponse()).GetResponseStream();
            StreamReader strmReader = new StreamReader(strtemp, Encoding.UTF8);
            responseStr = strmReader.ReadToEnd();
            strtemp.Close();
            strmReader.Close();

            Stream stream = ((HttpWebResponse)((HttpWebRequest)WebRequest.
            Create(url)).GetResponse()).GetResponseStream();
            StreamReader streamReader = new StreamReader(stream, Encoding.UTF8);
            responseStr = streamReader.ReadToEnd();
            stream.Close();
            streamReader.Close();
            return responseStr;
        }



        /// <summary>
        /// 获取网络时间
        /// </summary>
        /// <returns></returns>
        public static DateTime GetNowTime()
        {
            //获取网络时间戳
            try
            {
                var responseStr = GetHtmltxt("https://time.weather.gov.hk/cgi-bin/time5a.pr?a=2");
                // Takes the first ten digits after "0=" as Unix seconds; the trailing \d+ needs at
                // least one more digit, which is dropped. For "0=1234567890123" the group is
                // "1234567890".
                Regex reg = new Regex(@"0=(?<timestamp>\d{10})\d+");
                Match m = reg.Match(responseStr);
                if (m.Success)
                {
                    return GetTime(m.Groups["timestamp"].Value);
                }
                else
                {
                    return DateTime.Now;
                }
            }
            catch (Exception)
            {
                // Any exception from the request, the parsing or the conversion ends here with the
                // local machine clock.
                return DateTime.Now;
            }
        }

        /// <summary>
        /// 时间戳转换成时间
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        private static DateTime GetTime(string timeStamp)
        {
            DateTime dateTimeStart = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1)); //当地时区
            // Appending seven zeros multiplies the seconds by 10^7, giving 100-nanosecond ticks,
            // so "1234567890" becomes 12345678900000000 ticks.
            long lTime = long.Parse(timeStamp + "0000000");
            TimeSpan toNow = new TimeSpan(lTime); //这个时间格式为从1970年1月1日开始的时间
            return dateTimeStart.Add(toNow);//返回加上时间戳的时间
        }


        /// <summary>
        /// 根据时间获取时间戳
        /// </summary>
        /// <returns></returns>
        public static int GetTimeStamp(DateTime dt)
        {
            //指定日期
            DateTime dt2 = new DateTime(1970, 1, 1, 8, 0, 0);
            //获取本地时间与1970年相差的秒数
            return Convert.ToInt32((dt - dt2).TotalSeconds);
        }
    }
}
