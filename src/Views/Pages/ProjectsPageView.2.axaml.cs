/*
 * Builds a WrapPanel that lays out the projects page content horizontally, wrapping onto new rows.
 */
using System;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;

namespace RenraTor.Desktop.Views.Pages;

public partial class ProjectsPageView : UserControl
{
    private partial class ProjectsPageContentBuilder
    {
        public static object BuildWrapPanel(IServiceProvider serviceProvider)
        {
            var panel = new WrapPanel();
            // At template priority, a local value set later still overrides this orientation.
            panel.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            return panel;
        }
    }
}
