/*
 * Builds the AI studio page's controls in code instead of from markup. InitializeComponent passes
 * the app's service provider and the view itself to PopulateLayout. The item-template factories in
 * XamlClosure_7 each forward the provider to a builder method that returns a new control for each
 * item. BuildMessage lays out one chat message as a bordered vertical stack: a header, a markdown
 * body and a row of action buttons, each bound by property name to the item it displays.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Markdown.Avalonia;

namespace RenraTor.Desktop.Views.Pages;

public partial class AiStudioPageView
{
    /// <summary>There is no AiStudioPageView.axaml: the layout is built in code by PopulateLayout.</summary>
    private void InitializeComponent() => PopulateLayout(App.Services!, this);

    /// <summary>The item templates of PopulateLayout: message, thread card, job row, media row.</summary>
    private static class XamlClosure_7
    {
        public static object Build_1(IServiceProvider serviceProvider) => AiStudioPageBuilder.BuildMessage(serviceProvider);

        public static object Build_2(IServiceProvider serviceProvider) => AiStudioPageBuilder.BuildContent(serviceProvider);

        public static object Build_3(IServiceProvider serviceProvider) => AiStudioPageBuilder.BuildView(serviceProvider);

        public static object Build_4(IServiceProvider serviceProvider) => AiStudioPageBuilder.BuildView2(serviceProvider);
    }

    private partial class AiStudioPageBuilder
    {
        /// <summary>One chat message: role and time, the text as markdown, Copy and Save as note.</summary>
        public static object BuildMessage(IServiceProvider serviceProvider)
        {
            var panel = new StackPanel { Spacing = 4 };

            var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            var role = new TextBlock { FontSize = 10, FontWeight = FontWeight.SemiBold };
            // These bindings name no source, so they resolve against the control's DataContext;
            // Role, Timestamp and Text are therefore property paths on the message item.
            role.Bind(TextBlock.TextProperty, new Binding("Role"));
            header.Children.Add(role);
            var time = new TextBlock { FontSize = 10 };
            // In this custom format the slashes become the current culture's date separator, and
            // HH gives 24-hour time, so 5 pm shows as 17:00.
            time.Bind(TextBlock.TextProperty, new Binding("Timestamp") { StringFormat = "{0:MM/dd/yyyy HH:mm}" });
            header.Children.Add(time);
            panel.Children.Add(header);

            var text = new MarkdownScrollViewer { Classes = { "ai-markdown" } };
            text.Bind(MarkdownScrollViewer.MarkdownProperty, new Binding("Text"));
            panel.Children.Add(text);

            var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            actions.Children.Add(CreateActionButton("Copy", "CopyMessageCommand"));
            actions.Children.Add(CreateActionButton("Save as note", "SaveAsNoteCommand"));
            panel.Children.Add(actions);

            // The bottom margin of 12 keeps consecutive messages apart.
            return new Border { Margin = new Thickness(0, 0, 0, 12), Child = panel };
        }
    }
}
