/*
 * Creates and removes Windows .lnk shortcuts through the Windows Script Host object model. The
 * desktop and Start menu methods first look for a ready-made shortcut beside the target program
 * and copy it. If there is none, they fall back to CreateShortcut, which writes a new one unless
 * an existing shortcut already points at the same target. The delete methods work on the same
 * per-user desktop and Programs folders.
 */
namespace EvriVio.Setup.Utils
{
    using IWshRuntimeLibrary;
    using System;
    using System.IO;

    internal class ShortcutLnk
    {
        /// <summary>
        /// 创建快捷方式
        /// </summary> 
        /// <param name="directory">目录路径</param>
        /// <param name="shortcutName">快捷方式名称，不包含后缀名(*.lnk)</param>
        /// <param name="targetPath">快捷方式实际指向的路径</param>
        /// <param name="description">描述信息</param> 
        /// <param name="iconLocation">icon指向路径</param>
        public static void CreateShortcut(string directory, string shortcutName, string targetPath, string description = null, string iconLocation = null)
        {
            // The folder is created even when the target turns out to be absent and no shortcut is
            // written.
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            // An absent target ends the call silently, so no shortcut to a nonexistent file is
            // written.
            if (!(System.IO.File.Exists(targetPath))) { return; }

            string lnk = Path.Combine(directory, string.Format("{0}.lnk", shortcutName));

            // An existing shortcut with the same target is left alone; one pointing elsewhere is
            // overwritten by the Save below.
            if (System.IO.File.Exists(lnk) && ShortcutTargetPathCompare(lnk, targetPath))
                return;

            WshShell shell = new WshShell();
            // CreateShortcut loads the file when it exists and starts an empty one otherwise;
            // nothing is written until Save.
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(lnk);
            
            shortcut.TargetPath = targetPath;
            shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);    //设置起始位置
            shortcut.WindowStyle = 1;     //设置运行方式，默认为常规窗口
            shortcut.Description = description;
            // Without an icon path, the target's own icon is used.
            shortcut.IconLocation = string.IsNullOrWhiteSpace(iconLocation) ? targetPath : iconLocation;
            shortcut.Save();           //创建
        }

        /// <summary>
        /// 创建快捷方式：设置在开始菜单
        /// </summary> 
        /// <param name="shortcutName">快捷方式名称，不包含后缀名(*.lnk)</param>
        /// <param name="targetPath">快捷方式实际指向的路径</param>
        /// <param name="description">描述信息</param> 
        /// <param name="iconLocation">icon指向路径</param>
        public static void CreateShortCutOnStartMenu(string shortcutName, string targetPath, string description = null, string iconLocation = null)
        {
            // Programs is the current user's Start menu Programs folder, not the all-users one.
            string startMenuDir = Environment.GetFolderPath(Environment.SpecialFolder.Programs);//开始菜单目录

            string excuteProgramDir = Path.GetDirectoryName(targetPath);

            string preparedShortcut = Path.Combine(excuteProgramDir, shortcutName + ".lnk");

            // A prepared .lnk beside the executable takes priority and replaces any shortcut of
            // the same name; its target is not checked.
            if (System.IO.File.Exists(preparedShortcut))
            {
                System.IO.File.Copy(preparedShortcut, Path.Combine(startMenuDir, shortcutName + ".lnk"), true);
            }
            else
            {
                CreateShortcut(startMenuDir, shortcutName, targetPath, description, iconLocation);
            }
        }

        /// <summary>
        /// 创建快捷方式：桌面路径
        /// </summary> 
        /// <param name="shortcutName">快捷方式名称，不包含后缀名(*.lnk)</param>
        /// <param name="targetPath">快捷方式实际指向的路径</param>
        /// <param name="description">描述信息</param> 
        /// <param name="iconLocation">icon指向路径</param>
        public static void CreateShortcutOnDesktop(string shortcutName, string targetPath, string description = null, string iconLocation = null)
        {
            string desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);//桌面目录

            string excuteProgramDir = Path.GetDirectoryName(targetPath);

            string preparedShortcut = Path.Combine(excuteProgramDir, shortcutName + ".lnk");

            // Same order as the Start menu method: the prepared shortcut is copied over any
            // existing desktop shortcut.
            if (System.IO.File.Exists(preparedShortcut))
            {
                System.IO.File.Copy(preparedShortcut, Path.Combine(desktopDir, shortcutName + ".lnk"), true);
            }
            else
            {
                CreateShortcut(desktopDir, shortcutName, targetPath, description, iconLocation);
            }
        }


        //创建桌面快捷方式时先判断同名的快捷方式指向的路径，如相同则不再创建快捷方式
        private static bool ShortcutTargetPathCompare(string shortcutPath, string targetNew)
        {
            // The comparison is ordinal and case-sensitive, so "C:\App\a.exe" and "c:\app\a.exe"
            // count as different and the shortcut is written again.
            WshShell shell = new WshShell();
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
            return targetNew==shortcut.TargetPath;
        }

        public static void DeleteShortcutOnDesktop(string shortcutName)
        {
            // Accepts names with or without the extension, in any letter case; File.Delete does
            // nothing when the file is absent.
            if (!(shortcutName.ToLower().EndsWith(".lnk"))) shortcutName += ".lnk";
            string desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);//桌面目录
            System.IO.File.Delete(Path.Combine(desktopDir, shortcutName));
        }
        public static void DeleteShortcutOnStartMenu(string shortcutName)
        {
            if (!(shortcutName.ToLower().EndsWith(".lnk"))) shortcutName += ".lnk";
            string startMenuDir = Environment.GetFolderPath(Environment.SpecialFolder.Programs);//开始菜单目录
            System.IO.File.Delete(Path.Combine(startMenuDir, shortcutName));
        }
    }
}
