/*
 * Holds version-check data parsed from JSON, plus fields set locally, and decides whether the
 * served version is newer than the running one. Only members marked DataMember are filled by the
 * data-contract serializer; isNewVersion compares dotted numeric segments through compareVersion
 * and versionPart.
 */
using System;
using System.Runtime.Serialization;
using Web3Tool.FunClass;

namespace Web3Tool.DataModel
{
    /// <summary>
    /// 版本信息, 由版本检测接口的 JSON 反序列化得到(CoreFunUtils.JsonToObject, DataContractJsonSerializer):
    /// {"Type":"90","Code":"0","Version":"1.01","Desc2":"...","Url":"下载地址","MainUrl":"官网","IsMust":"0"}
    /// State / IsUpdated / CurVersion 由本地设置.
    /// </summary>
    [DataContract]
    public class VersionModel
    {
        public VersionModel()
        {
        }

        /// <summary>
        /// 1=获取版本信息成功, 0=失败
        /// </summary>
        public int State { get; set; }
        /// <summary>
        /// 应用类型
        /// </summary>
        [DataMember]
        public string Type { get; set; }
        /// <summary>
        /// "0" 表示有新版本(旧接口)
        /// </summary>
        [DataMember]
        public string Code { get; set; }
        /// <summary>
        /// 最新版本号
        /// </summary>
        [DataMember]
        public string Version { get; set; }
        /// <summary>
        /// 安装包说明(大小)
        /// </summary>
        [DataMember]
        public string Desc2 { get; set; }
        /// <summary>
        /// 安装包下载地址
        /// </summary>
        [DataMember]
        public string Url { get; set; }
        /// <summary>
        /// 官网地址
        /// </summary>
        [DataMember]
        public string MainUrl { get; set; }
        /// <summary>
        /// "1" 表示强制更新
        /// </summary>
        [DataMember]
        public string IsMust { get; set; }
        /// <summary>
        /// "1" 检测中, "0" 已检测
        /// </summary>
        public string IsUpdated { get; set; }
        /// <summary>
        /// 当前程序版本
        /// </summary>
        public string CurVersion { get; set; }

        /// <summary>
        /// 最新版本号 Version 是否比当前版本 CurVersion 新(按 . 分段逐段比较数字)
        /// </summary>
        public bool isNewVersion()
        {
            // An empty Version, as after a failed or empty reply, never reports an update.
            if (string.IsNullOrEmpty(Version))
            {
                return false;
            }
            // Falls back to CoreFunType.version when no current version was set locally.
            string curVersion = string.IsNullOrEmpty(CurVersion) ? CoreFunType.version : CurVersion;
            return compareVersion(Version, curVersion) > 0;
        }

        static int compareVersion(string version, string otherVersion)
        {
            // Null becomes empty and a leading v or V is stripped, so "v1.2" and "1.2" compare the
            // same.
            string[] parts = (version ?? "").Trim().TrimStart('v', 'V').Split('.');
            string[] otherParts = (otherVersion ?? "").Trim().TrimStart('v', 'V').Split('.');
            // Missing trailing segments count as 0, so "1.0" equals "1.0.0".
            int count = Math.Max(parts.Length, otherParts.Length);
            for (int i = 0; i < count; i++)
            {
                long part = i < parts.Length ? versionPart(parts[i]) : 0;
                long otherPart = i < otherParts.Length ? versionPart(otherParts[i]) : 0;
                // Example: "1.02" against "1.1" compares 1 with 1, then 2 with 1, so 1.02 counts
                // as newer; segments are whole numbers, not decimal fractions.
                if (part != otherPart)
                {
                    return part > otherPart ? 1 : -1;
                }
            }
            return 0;
        }

        static long versionPart(string part)
        {
            long value;
            // A segment that is empty or not a whole number, such as "1b", parses as 0; leading
            // zeros drop, so "01" equals "1".
            return long.TryParse(part.Trim(), out value) ? value : 0;
        }
    }
}
