/*
 * Builds real views in a headless window. The main window with no user must route to the login
 * page. The overview view must show the selected profile's name, version and online count taken
 * from the server.
 */
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using Gml.Client.Models;
using Gml.Launcher.ViewModels;
using Gml.Launcher.ViewModels.Pages;
using Gml.Launcher.Views;
using Gml.Launcher.Views.Pages;
using Xunit;

namespace Gml.Launcher.Tests;

public class StartupTests
{
    [AvaloniaFact]
    public async Task MainWindowWithoutUserShowsTheLoginPage()
    {
        await using var sandbox = new Sandbox();
        var window = new MainWindow
        {
            DataContext = new MainWindowViewModel(null, sandbox.Manager, sandbox.Storage, sandbox.Checker)
        };
        window.Show();

        // Routing completes through the UI dispatcher, so the view appears only after Until has
        // pumped its jobs.
        await Sandbox.Until(() => window.GetVisualDescendants().OfType<LoginPageView>().Any());
        Assert.IsType<LoginPageViewModel>(window.GetVisualDescendants().OfType<LoginPageView>().Single().DataContext);
    }

    [AvaloniaFact]
    public async Task OverviewViewBuildsItsLayoutAndShowsTheSelectedProfile()
    {
        await using var sandbox = await Sandbox.StartAsync();
        var login = await sandbox.Manager.Auth("Steve", "steve-pass");
        var viewModel = new OverviewPageViewModel(sandbox.Screen, login.User!, sandbox.Manager, sandbox.Storage, sandbox.Checker);
        var window = new Window { Content = new OverviewPageView { DataContext = viewModel } };
        window.Show();

        await Sandbox.Until(() => viewModel.ListViewModel.SelectedProfile is not null);
        viewModel.ListViewModel.SelectedProfile = viewModel.ListViewModel.Profiles.Single(p => p.Name == "Modded");
        // Runs pending dispatcher work so the bindings reflect the new selection before the visual
        // tree is read.
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();

        // TextBlocks without inlines have null Inlines, hence the empty fallback in the online
        // count check below.
        var texts = window.GetVisualDescendants().OfType<TextBlock>().ToList();
        Assert.Contains(texts, t => t.Text == "Modded");
        Assert.Contains(texts, t => t.Text == "21.1.77");
        // The online total is the sum of the profile's servers: 42 + 0.
        Assert.Contains(texts.SelectMany(t => t.Inlines ?? []).OfType<Run>(), run => run.Text == "42");
    }
}
