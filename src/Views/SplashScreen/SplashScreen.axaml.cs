using System.IO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.ReactiveUI;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels;
using ReactiveUI;

namespace Gml.Launcher.Views.SplashScreen;

public partial class SplashScreen : ReactiveWindow<SplashScreenViewModel>
{
    public SplashScreen()
    {
        InitializeComponent(true);
        LauncherTheme.Current.AttachWindowIcon(this);
    }

    private async void SelectInstallationFolder(object? sender, RoutedEventArgs e)
    {
        var folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            AllowMultiple = false,
            Title = "Выберите папку для файлов Lorlevo Launcher"
        });

        if (folders.Count != 1)
        {
            return;
        }

        var selectedPath = folders[0].Path.LocalPath;
        await ViewModel!.SelectInstallationFolderAsync(Path.GetFullPath(selectedPath));
    }

    private async void UseDefaultInstallationFolder(object? sender, RoutedEventArgs e)
    {
        await ViewModel!.UseDefaultInstallationFolderAsync();
    }

    public MainWindow GetMainWindow()
    {
        return new MainWindow
        {
            DataContext = new MainWindowViewModel(ViewModel?.AuthenticatedUser, null, null, null)
        };
    }
}
