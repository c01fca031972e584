using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Gml.Launcher.Core.Exceptions;
using Gml.Launcher.Core.Services;
using Gml.Launcher.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;

namespace Gml.Launcher.ViewModels.Pages;

/// <summary>
/// Настройки запуска игры: память для клиента.
/// </summary>
public class SettingsPageViewModel : PageViewModelBase
{
    /// <summary>Ключ хранилища с памятью для игры, МБ.</summary>
    public const string MemoryKey = "GameMemory";

    public const int DefaultMemory = 2048;

    private readonly IStorageService _storageService;

    [Reactive] public decimal? MemoryMb { get; set; }

    public SettingsPageViewModel(IScreen? screen, IStorageService? storageService = null) : base(screen)
    {
        _storageService = storageService ?? Locator.Current.GetService<IStorageService>()
            ?? throw new ServiceNotFoundException(typeof(IStorageService));

        // Every value the user sets is stored at once; the page has no save button.
        this.WhenAnyValue(vm => vm.MemoryMb).Where(value => value is not null)
            .Subscribe(value => _storageService.SetAsync(MemoryKey, (int)value!.Value));

        _ = LoadAsync();
    }

    public async Task LoadAsync()
    {
        MemoryMb = await _storageService.GetAsync<int?>(MemoryKey) ?? DefaultMemory;
    }
}
