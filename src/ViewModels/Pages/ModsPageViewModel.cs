using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Gml.Client.Interfaces;
using Gml.Client.Models;
using Gml.Launcher.Core.Exceptions;
using Gml.Launcher.ViewModels.Base;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Sentry;
using Splat;

namespace Gml.Launcher.ViewModels.Pages;

/// <summary>
/// Необязательный мод профиля и его состояние на диске.
/// </summary>
public class ExternalModReadDto(string name) : ReactiveObject
{
    public string Name { get; } = name;

    [Reactive] public bool IsEnabled { get; set; }
}

/// <summary>
/// Необязательные моды выбранного профиля: включение и выключение.
/// </summary>
public class ModsPageViewModel : PageViewModelBase
{
    private readonly ProfileReadDto _profile;
    private readonly ILauncherUser _user;
    private readonly IGmlClientManager _manager;

    /// <summary>Страница, с которой открыт список модов.</summary>
    public OverviewPageViewModel SandboxViewModel { get; }

    /// <summary>Название и описание каждого мода по его имени.</summary>
    public IReadOnlyDictionary<string, OptionalModDto> ModsDetails { get; private set; } =
        new Dictionary<string, OptionalModDto>();

    [Reactive] public IReadOnlyList<ExternalModReadDto> Mods { get; set; } = [];
    [Reactive] public int ModsEnabledCount { get; set; }
    [Reactive] public int ModsCount { get; set; }
    [Reactive] public bool? IsAllModsEnabled { get; set; }
    [Reactive] public string ToggleAllText { get; set; } = string.Empty;
    [Reactive] public bool IsUnsavedChanges { get; set; } = true;
    [Reactive] public bool IsModsEmpty { get; set; } = true;
    [Reactive] public bool HasMods { get; set; }

    public ReactiveCommand<Unit, IRoutableViewModel> BackToSandboxControlCommand => GoBackCommand;

    public ReactiveCommand<ExternalModReadDto, Unit> ToggleExternalModCommand { get; }

    public ReactiveCommand<Unit, Unit> ToggleAllModsCommand { get; }

    public ModsPageViewModel(IScreen? screen, OverviewPageViewModel sandboxViewModel, ProfileReadDto profile,
        ILauncherUser user, IGmlClientManager? manager = null)
        : base(screen)
    {
        SandboxViewModel = sandboxViewModel;
        _profile = profile;
        _user = user;
        _manager = manager ?? Locator.Current.GetService<IGmlClientManager>()
            ?? throw new ServiceNotFoundException(typeof(IGmlClientManager));

        // The check box has already flipped IsEnabled when its command runs, so the command writes that state.
        ToggleExternalModCommand = ReactiveCommand.CreateFromTask<ExternalModReadDto>(mod => ApplyAsync([mod], mod.IsEnabled));
        ToggleAllModsCommand = ReactiveCommand.CreateFromTask(() => ApplyAsync(Mods, IsAllModsEnabled != true));

        _ = LoadAsync();
    }

    public async Task LoadAsync()
    {
        try
        {
            var mods = await _manager.GetOptionalMods(_profile.Name, _user);
            ModsDetails = mods.ToDictionary(mod => mod.Name);
            Mods = mods.Select(mod => new ExternalModReadDto(mod.Name)
            {
                IsEnabled = _manager.IsModEnabled(_profile.Name, mod)
            }).ToList();
        }
        catch (Exception e)
        {
            SentrySdk.CaptureException(e);
        }

        Recount();
    }

    private async Task ApplyAsync(IReadOnlyList<ExternalModReadDto> mods, bool enabled)
    {
        IsUnsavedChanges = false;

        foreach (var mod in mods)
        {
            var details = ModsDetails[mod.Name];
            try
            {
                await _manager.SetModEnabled(_profile.Name, details, enabled, _user);
            }
            catch (Exception e)
            {
                SentrySdk.CaptureException(e);
            }

            // The disk decides what is shown, so a failed switch shows the mod as it really is.
            mod.IsEnabled = _manager.IsModEnabled(_profile.Name, details);
        }

        Recount();
        IsUnsavedChanges = true;
    }

    private void Recount()
    {
        ModsCount = Mods.Count;
        ModsEnabledCount = Mods.Count(mod => mod.IsEnabled);
        IsAllModsEnabled = ModsEnabledCount == 0 ? false : ModsEnabledCount == ModsCount ? true : null;
        ToggleAllText = IsAllModsEnabled == true ? "Выключить все" : "Включить все";
        HasMods = ModsCount > 0;
        IsModsEmpty = !HasMods;
    }
}
