/*
 * Code-behind for a reactive Avalonia login page control typed to LoginPageViewModel; its
 * constructor registers activation, then loads the XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Gml.Launcher.Core.Converters;
using Gml.Launcher.ViewModels.Pages;
using ReactiveUI;

namespace Gml.Launcher.Views.Pages;

public partial class LoginPageView : ReactiveUserControl<LoginPageViewModel>
{
    public LoginPageView()
    {
        // The activation block is empty, so nothing is subscribed or added to disposables when the
        // view activates.
        this.WhenActivated(disposables => { });
        // Builds this control's content from its matching XAML markup.
        AvaloniaXamlLoader.Load(this);
    }
}
