using Newtonsoft.Json;
using System.Windows;

namespace text2
{
    /// <summary>
    /// 客端版本信息实体类
    /// </summary>
    public class Usings
    {
        /// <summary>
        /// isForce is an int flag, not a bool.
        /// </summary>
        public int isForce { get; set; }
        public int versionCode { get; set; }
    }

    /// <summary>
    /// 服务端json返回数据实体类
    /// </summary>
    public class JsonBack { 
        /// <summary>
        /// Property names must match the JSON keys; Json.NET matches them ignoring case by default.
        /// </summary>
        public int code { get; set; }
        public string msg { get; set; }
        public data data { get; set; }
    }
    /// <summary>
    /// JsonBack中data的实体类
    /// </summary>
    public class data
    {
        /// <summary>
        /// 下载地址
        /// </summary>
        public string urlString { get; set; }
        /// <summary>
        /// 版本号
        /// </summary>
        public int versionCode { get; set; }
        /// <summary>
        /// 是否强制更新
        /// </summary>
        public int isForce { get; set; }
        /// <summary>
        /// 更新提示说明
        /// </summary>
        public string upgradeNotes { get; set; }
    }
}
