/*
 * Window code-behind whose constructor only loads the layout defined in markup.
 */
using Avalonia.Controls;

namespace CarParking.FeeClient.Views // 定义视图命名空间
{
    public partial class SettingsWindow : Window // 设置窗口
    {
        public SettingsWindow() // 构造函数
        {
            // Without this call the window shows none of its controls.
            InitializeComponent(); // 初始化组件
        }
    }
}
