/*
 * Decides whether a plate value means "no plate" and turns such values into the single NoPlate
 * constant, while real plates keep their text with edge noise removed. Clean strips whitespace,
 * NUL, '?' and replacement-character padding. IsNoPlate checks the cleaned text against an alias
 * set and two substring rules, and Normalize combines the two.
 */
using System;
using System.Collections.Generic;

namespace CarParking.Comm.Helper
{
    /// <summary>
    /// 无车牌（PlateNo 字段）统一显示与入库规则。
    /// 入库/导入：别名 → <see cref="NoPlate"/>（无牌车）
    /// 展示/搜索：历史 _无_、_无、? 等 → 无牌车；用户输入「无牌」「無牌」「无」「無」等也匹配无牌车记录
    /// </summary>
    public static class PlateNoHelper
    {
        /// <summary>默认显示值</summary>
        public const string NoPlate = "无牌车";

        /// <summary>
        /// 识别为「无牌」/无牌车的输入或存量值（历史 _无_、? 等仍映射到 NoPlate 展示）
        /// </summary>
        private static readonly HashSet<string> NoPlateAliases = new(StringComparer.OrdinalIgnoreCase)
        {
            "无",
            "無",
            "无牌",
            "無牌",
            "无车牌",
            "無車牌",
            "无牌车",
            "無牌車",
            "无车牌号",
            "無車牌號",
            "_无_",
            "_無_",
            "NO PLATE",
            "NOPLATE",
            "NO_PLATE",
            "N/A",
            "-",
            "UNKNOWN",
            "NONE",
            "NULL",
            "EMPTY",
            "UNLICENSED",
            "UNLICENSED VEHICLE",
            "NO LICENSE"
        };

        /// <summary>
        /// Returns true for null or blank input, for any alias (ignoring case, so "none" and
        /// "NoPlate" match), and for any text containing 无牌 or 無牌. Example: " ?无牌? " cleans to
        /// "无牌", which gives true.
        /// </summary>
        public static bool IsNoPlate(string? plate)
        {
            if (string.IsNullOrWhiteSpace(plate))
                return true;
            var t = Clean(plate);
            if (NoPlateAliases.Contains(t))
                return true;
            if (t.Contains("无牌", StringComparison.OrdinalIgnoreCase))
                return true;
            if (t.Contains("無牌", StringComparison.OrdinalIgnoreCase))
                return true;
            if (t == "无" || t == "無")
                return true;
            return false;
        }

        /// <summary>
        /// 最终入库/展示前的车牌规范化（与历史 _无_ 等统一为「无牌车」）
        /// </summary>
        public static string Normalize(string? plate)
        {
            // Cleaning first means a real plate is returned trimmed: " AB123? " comes back as
            // "AB123".
            var t = Clean(plate);
            if (IsNoPlate(t))
                return NoPlate;
            return t;
        }

        private static string Clean(string? plate)
        {
            if (string.IsNullOrWhiteSpace(plate))
                return "";
            // Embedded NULs are removed anywhere, but '?', the replacement character and spaces
            // are removed only at the ends, so "A?B" keeps its inner '?'.
            return plate.Trim()
                .Replace("\0", "")
                .Trim('\0', '?', '�', ' ');
        }
    }
}
