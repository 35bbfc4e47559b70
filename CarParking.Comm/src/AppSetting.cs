/*
 * Process-wide settings shared by all parts: the configuration the program reads at start (the
 * DAL takes its ConnectionStrings from it), the public URL prefix of capture images and the folder
 * on disk that prefix is served from. The programs set Configuration before the first database or
 * image access.
 */
using Microsoft.Extensions.Configuration;

namespace CarParking.Comm
{
    public static class AppSetting
    {
        /// <summary>
        /// 程序启动时读入的配置（appsettings.json）
        /// </summary>
        public static IConfiguration? Configuration { get; set; }

        /// <summary>
        /// 抓拍图片的访问前缀，如 /car/
        /// </summary>
        public static string PicPath => Configuration?["PicPath"] ?? "/car/";

        /// <summary>
        /// 抓拍图片的物理目录（wwwroot 下与 PicPath 同名的目录，带结尾分隔符）
        /// </summary>
        public static string PicFullPath()
        {
            var root = Configuration?["PicFullPath"];
            if (string.IsNullOrWhiteSpace(root))
                root = Path.Combine(AppContext.BaseDirectory, "wwwroot", PicPath.Trim('/', '\\'));
            Directory.CreateDirectory(root);
            return Path.TrimEndingDirectorySeparator(root) + Path.DirectorySeparatorChar;
        }
    }
}
