/*
 * Bindable profile list plus the selected profile, which raises change notifications through the
 * Reactive attribute.
 */
using System.Collections.ObjectModel;
using Gml.Client.Models;
using Gml.Launcher.ViewModels.Base;
using ReactiveUI.Fody.Helpers;

namespace Gml.Launcher.ViewModels.Components;

/// <summary>
/// Список профилей и выбранный профиль.
/// </summary>
public class ListViewModel : ViewModelBase
{
    public ObservableCollection<ProfileReadDto> Profiles { get; } = new();

    [Reactive] public ProfileReadDto? SelectedProfile { get; set; }
}
