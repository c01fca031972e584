/*
 * Avalonia user control for the cabinet page, typed to its ReactiveUI view model.
 */
using Avalonia.ReactiveUI;
using Gml.Launcher.ViewModels.Pages;
using ReactiveUI;

namespace Gml.Launcher.Views.Pages;

public partial class CabinetPageView : ReactiveUserControl<CabinetPageViewModel>
{
    public CabinetPageView()
    {
        // An empty activation block still hooks the view into ReactiveUI's activation lifecycle.
        this.WhenActivated(_ => { });
        InitializeComponent();
    }
}
