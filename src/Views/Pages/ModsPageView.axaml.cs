/*
 * Code-behind for a ReactiveUI user control typed to ModsPageViewModel that loads its XAML layout
 * when constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.ReactiveUI;
using Gml.Launcher.ViewModels.Pages;
using ReactiveUI;

namespace Gml.Launcher.Views.Pages;

public partial class ModsPageView : ReactiveUserControl<ModsPageViewModel>
{
    public ModsPageView()
    {
        // The activation block is empty, so nothing is subscribed or disposed when the view
        // activates.
        this.WhenActivated(_ =>
        {
        });

        AvaloniaXamlLoader.Load(this);
    }
}
