#pragma warning disable 1591

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Projektanker.Icons.Avalonia;
using RenraTor.Desktop.ViewModels.Pages;

namespace RenraTor.Desktop.Views.Pages {
    
    
    /// <summary>
    /// AdminPageView
    /// </summary>
    public partial class AdminPageView : global::Avalonia.Controls.UserControl {
        private static void BuildLayout(IServiceProvider serviceProvider, AdminPageView view) {
            var root = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*"),
                Margin = new Thickness(24)
            };
            view.Content = root;

            var header = new StackPanel
            {
                [Grid.RowProperty] = 0,
                Spacing = 8,
                Margin = new Thickness(0, 0, 0, 12)
            };
            root.Children.Add(header);

            header.Children.Add(new ProgressBar
            {
                [!Visual.IsVisibleProperty] = new Binding("IsBusy"),
                IsIndeterminate = true,
                Height = 3
            });
            header.Children.Add(CreateMessageBorder(
                new Binding("IsUnauthorized"), "LoadError",
                4294966251u, 4293978051u, 4287392276u));
            header.Children.Add(CreateMessageBorder(
                new Binding("ModelError") { Converter = StringConverters.IsNotNullOrEmpty }, "ModelError",
                4294765546u, 4294030512u, 4290195751u));
            header.Children.Add(CreateMessageBorder(
                new Binding("AccountActionMessage") { Converter = StringConverters.IsNotNullOrEmpty }, "AccountActionMessage",
                4293588977u, 4290109644u, 4280252997u));

            var tabs = new TabControl
            {
                [Grid.RowProperty] = 1,
                Padding = new Thickness(0, 12, 0, 0)
            };
            root.Children.Add(tabs);

            // Users tab
            var usersGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*") };
            tabs.Items.Add(new TabItem { Header = "Users", Content = usersGrid });

            var lastSyncText = new TextBlock
            {
                [Grid.ColumnProperty] = 1,
                [!TextBlock.TextProperty] = new Binding("AccountLastSyncText"),
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 12,
                Margin = new Thickness(0, 0, 12, 0)
            };
            ApplyForeground(view, lastSyncText, "RenraTorGreyBrush");

            usersGrid.Children.Add(new Border
            {
                [Grid.RowProperty] = 0,
                Classes = { "card" },
                Padding = new Thickness(16, 12),
                Margin = new Thickness(0, 0, 0, 12),
                Child = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                    Children =
                    {
                        new TextBox
                        {
                            [Grid.ColumnProperty] = 0,
                            [!TextBox.TextProperty] = new Binding("SearchText", BindingMode.TwoWay),
                            Watermark = "Search by name, email, role...",
                            Margin = new Thickness(0, 0, 12, 0)
                        },
                        lastSyncText,
                        new Button
                        {
                            [Grid.ColumnProperty] = 2,
                            Classes = { "primary" },
                            Padding = new Thickness(14, 8),
                            [!Button.CommandProperty] = new Binding("OpenInviteUserCommand"),
                            [!Visual.IsVisibleProperty] = new Binding("CanManage"),
                            [!InputElement.IsEnabledProperty] = new Binding("IsNotBusy"),
                            Content = CreateIconLabel("mdi-account-plus-outline", "Invite user")
                        }
                    }
                }
            });

            var inviteTitle = new TextBlock
            {
                Text = "Invite a team member",
                FontSize = 15,
                FontWeight = FontWeight.SemiBold
            };
            ApplyForeground(view, inviteTitle, "RenraTorNavyBrush");

            var inviteHint = new TextBlock
            {
                Text = "They join as a User and get an email to set their password. You can change their role once they appear in the list.",
                FontSize = 11,
                TextWrapping = TextWrapping.Wrap
            };
            ApplyForeground(view, inviteHint, "RenraTorGreyBrush");

            usersGrid.Children.Add(new Border
            {
                [Grid.RowProperty] = 1,
                Classes = { "card" },
                Margin = new Thickness(0, 0, 0, 12),
                [!Visual.IsVisibleProperty] = new Binding("IsInviteExpanded"),
                Child = new StackPanel
                {
                    Spacing = 12,
                    Children =
                    {
                        inviteTitle,
                        inviteHint,
                        new Grid
                        {
                            ColumnDefinitions = new ColumnDefinitions("*,12,*,12,2*"),
                            Children =
                            {
                                AtColumn(CreateField("FIRST NAME", "InviteFirstName", false), 0),
                                AtColumn(CreateField("LAST NAME", "InviteLastName", false), 2),
                                AtColumn(CreateField("EMAIL", "InviteEmail", false, "name@company.com"), 4)
                            }
                        },
                        new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 8,
                            HorizontalAlignment = HorizontalAlignment.Right,
                            Children =
                            {
                                new Button
                                {
                                    Classes = { "ghost" },
                                    Content = "Cancel",
                                    Padding = new Thickness(14, 8),
                                    [!Button.CommandProperty] = new Binding("CancelInviteUserCommand")
                                },
                                new Button
                                {
                                    Classes = { "primary" },
                                    Padding = new Thickness(14, 8),
                                    [!Button.CommandProperty] = new Binding("InviteUserCommand"),
                                    [!InputElement.IsEnabledProperty] = new Binding("!IsInviting"),
                                    Content = CreateIconLabel("mdi-email-send-outline", "Send invite")
                                }
                            }
                        }
                    }
                }
            });

            usersGrid.Children.Add(new Border
            {
                [Grid.RowProperty] = 2,
                Classes = { "card" },
                Padding = new Thickness(0),
                Child = new ScrollViewer
                {
                    Content = new ItemsControl
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding("Users"),
                        ItemTemplate = new FuncDataTemplate<AccountUserRowViewModel>((row, nameScope) => BuildUserRow())
                    }
                }
            });

            // Account details tab
            var accountTitle = new TextBlock
            {
                [Grid.ColumnProperty] = 0,
                Text = "Account details",
                FontSize = 16,
                FontWeight = FontWeight.SemiBold,
                VerticalAlignment = VerticalAlignment.Center
            };
            ApplyForeground(view, accountTitle, "RenraTorNavyBrush");

            var portalNote = new TextBlock
            {
                Text = "Logo, invoicing setup, integrations and billing are managed in the portal.",
                FontSize = 11,
                TextWrapping = TextWrapping.Wrap
            };
            ApplyForeground(view, portalNote, "RenraTorGreyBrush");

            var accountSaveMessage = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("AccountSaveMessage"),
                [!Visual.IsVisibleProperty] = new Binding("AccountSaveMessage") { Converter = StringConverters.IsNotNullOrEmpty },
                FontSize = 12
            };
            ApplyForeground(view, accountSaveMessage, "RenraTorGreyBrush");

            var accountSaveError = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("AccountSaveError"),
                [!Visual.IsVisibleProperty] = new Binding("AccountSaveError") { Converter = StringConverters.IsNotNullOrEmpty },
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                Foreground = new ImmutableSolidColorBrush(4290195751u)
            };

            var accountPanel = new StackPanel
            {
                Spacing = 12,
                Children =
                {
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children =
                        {
                            accountTitle,
                            new Button
                            {
                                [Grid.ColumnProperty] = 1,
                                Classes = { "primary" },
                                Padding = new Thickness(16, 8),
                                [!Button.CommandProperty] = new Binding("UpdateAccountCommand"),
                                [!Visual.IsVisibleProperty] = new Binding("CanManage"),
                                [!InputElement.IsEnabledProperty] = new Binding("IsBusiness"),
                                Content = CreateIconLabel("mdi-content-save-outline", "Save changes")
                            }
                        }
                    },
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,12,*"),
                        RowDefinitions = new RowDefinitions("Auto,12,Auto,12,Auto"),
                        Children =
                        {
                            AtCell(CreateField("ACCOUNT NAME", "AccountName", true), 0, 0),
                            AtCell(CreateField("INDUSTRY", "AccountIndustry", true), 2, 0),
                            AtCell(CreateField("PRIMARY CONTACT", "AccountPrimaryContact", true), 0, 2),
                            AtCell(CreateField("PHONE", "AccountPhone", true), 2, 2),
                            AtCell(CreateField("EMAIL", "AccountEmail", true), 0, 4, 3)
                        }
                    },
                    new TextBlock
                    {
                        Text = "ADDRESS",
                        Classes = { "field-label" },
                        Margin = new Thickness(0, 6, 0, 0)
                    },
                    new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("2*,12,*,12,*"),
                        RowDefinitions = new RowDefinitions("Auto,12,Auto,12,Auto,12,Auto"),
                        Children =
                        {
                            AtCell(CreateField("ADDRESS LINE 1", "AccountAddressLine1", true), 0, 0, 5),
                            AtCell(CreateField("ADDRESS LINE 2", "AccountAddressLine2", true), 0, 2, 5),
                            AtCell(CreateField("CITY", "AccountCity", true), 0, 4),
                            AtCell(CreateField("STATE", "AccountState", true), 2, 4),
                            AtCell(CreateField("ZIP CODE", "AccountZipCode", true), 4, 4),
                            AtCell(CreateField("COUNTRY", "AccountCountry", true), 0, 6)
                        }
                    },
                    portalNote,
                    accountSaveMessage,
                    accountSaveError
                }
            };

            tabs.Items.Add(new TabItem
            {
                Header = "Account details",
                Content = new ScrollViewer
                {
                    Content = new Border
                    {
                        Classes = { "card" },
                        MaxWidth = 760,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Child = accountPanel
                    }
                }
            });
        }

        private static Border CreateMessageBorder(IBinding visibility, string textPath, uint background, uint borderBrush, uint foreground) {
            return new Border
            {
                [!Visual.IsVisibleProperty] = visibility,
                Background = new ImmutableSolidColorBrush(background),
                BorderBrush = new ImmutableSolidColorBrush(borderBrush),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(12, 10),
                Child = new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding(textPath),
                    Foreground = new ImmutableSolidColorBrush(foreground),
                    FontSize = 13,
                    TextWrapping = TextWrapping.Wrap
                }
            };
        }

        private static StackPanel CreateIconLabel(string icon, string text) {
            return new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Children =
                {
                    new Icon { Value = icon, FontSize = 14 },
                    new TextBlock { Text = text }
                }
            };
        }

        private static StackPanel CreateField(string label, string textPath, bool readOnlyUnlessBusiness, string? watermark = null) {
            var textBox = new TextBox
            {
                [!TextBox.TextProperty] = new Binding(textPath, BindingMode.TwoWay)
            };
            if (readOnlyUnlessBusiness)
            {
                textBox[!TextBox.IsReadOnlyProperty] = new Binding("!IsBusiness");
            }
            if (watermark != null)
            {
                textBox.Watermark = watermark;
            }

            return new StackPanel
            {
                Spacing = 4,
                Children =
                {
                    new TextBlock { Text = label, Classes = { "field-label" } },
                    textBox
                }
            };
        }

        private static T AtColumn<T>(T control, int column) where T : Control {
            Grid.SetColumn(control, column);
            return control;
        }

        private static T AtCell<T>(T control, int column, int row, int columnSpan = 1) where T : Control {
            Grid.SetColumn(control, column);
            Grid.SetRow(control, row);
            if (columnSpan > 1)
            {
                Grid.SetColumnSpan(control, columnSpan);
            }
            return control;
        }

        private static void ApplyForeground(AdminPageView view, TextBlock textBlock, string resourceKey) {
            if ((view.TryFindResource(resourceKey, out var value)
                 || Application.Current?.TryFindResource(resourceKey, out value) == true)
                && value is IBrush brush)
            {
                textBlock.Foreground = brush;
            }
        }
    }
}

#pragma warning restore 1591
