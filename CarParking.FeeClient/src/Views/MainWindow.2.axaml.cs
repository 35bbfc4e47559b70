using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;

namespace CarParking.FeeClient.Views
{
    /// <summary>
    /// 主窗口
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 两列排列的条目面板
        /// </summary>
        public static ITemplate<Panel?> TwoColumnItemsPanel { get; } =
            new FuncTemplate<Panel?>(() =>
                new UniformGrid()
                {
                    Columns = 2
                });
    }
}
