using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gml.Client.Interfaces;
using Gml.Client.Models;

namespace Gml.Launcher.Core.Services;

/// <summary>
/// Хранилище локальных аккаунтов лаунчера и сессий для быстрого перехода между ними.
/// </summary>
internal static class LauncherAccountsStorage
{
    /// <summary>
    /// Возвращает список сохранённых аккаунтов лаунчера.
    /// </summary>
    /// <param name="storageService">Сервис хранения.</param>
    public static async Task<List<AuthLauncherUser>> GetSavedUsersAsync(IStorageService storageService)
    {
        // A null result becomes an empty list, so callers can add to it without a null check.
        return await storageService.GetAsync<List<AuthLauncherUser>>("SavedUsers")
            ?? [];
    }

    /// <summary>
    /// Сохраняет аккаунт после успешной авторизации и делает его текущим.
    /// </summary>
    /// <param name="storageService">Сервис хранения.</param>
    /// <param name="launcherUser">Аккаунт лаунчера.</param>
    public static async Task SaveAuthenticatedUserAsync(IStorageService storageService, ILauncherUser launcherUser)
    {
        var savedUsers = await GetSavedUsersAsync(storageService);
        // Stored as a new AuthLauncherUser, so later changes to the caller's object don't reach
        // the saved list.
        var normalizedUser = CloneUser(launcherUser);

        // Removing earlier entries first keeps one entry per account; inserting at index 0 puts
        // the latest sign-in at the top.
        savedUsers.RemoveAll(user => IsSameUser(user, normalizedUser));
        savedUsers.Insert(0, normalizedUser);

        await storageService.SetAsync("SavedUsers", savedUsers);
        // UserInfo holds the current account separately from the saved list.
        await storageService.SetAsync("UserInfo", normalizedUser);
    }

    /// <summary>
    /// Делает аккаунт текущим без изменения его сессии.
    /// </summary>
    /// <param name="storageService">Сервис хранения.</param>
    /// <param name="launcherUser">Аккаунт лаунчера.</param>
    public static Task SetCurrentUserAsync(IStorageService storageService, ILauncherUser launcherUser)
    {
        return storageService.SetAsync("UserInfo", CloneUser(launcherUser));
    }

    /// <summary>
    /// Помечает сохранённую сессию аккаунта как истекшую.
    /// </summary>
    /// <param name="storageService">Сервис хранения.</param>
    /// <param name="launcherUser">Аккаунт лаунчера.</param>
    public static async Task MarkSessionExpiredAsync(IStorageService storageService, AuthLauncherUser launcherUser)
    {
        var savedUsers = await GetSavedUsersAsync(storageService);
        // IsSameUser matching means the passed object need not be the stored instance; an unknown
        // account leaves storage unchanged.
        var savedUser = savedUsers.FirstOrDefault(user => IsSameUser(user, launcherUser));

        if (savedUser is null)
        {
            return;
        }

        // Empty tokens and DateTime.MinValue dates make the stored session unusable while the
        // account stays in the list.
        savedUser.AccessToken = string.Empty;
        savedUser.RefreshToken = string.Empty;
        savedUser.ExpiredDate = DateTime.MinValue;
        savedUser.RefreshTokenExpiredDate = DateTime.MinValue;
        savedUser.IsAuth = false;

        await storageService.SetAsync("SavedUsers", savedUsers);
    }

    /// <summary>
    /// Удаляет сохранённый аккаунт из списка лаунчера.
    /// </summary>
    /// <param name="storageService">Сервис хранения.</param>
    /// <param name="launcherUser">Аккаунт лаунчера.</param>
    public static async Task RemoveSavedUserAsync(IStorageService storageService, AuthLauncherUser launcherUser)
    {
        var savedUsers = await GetSavedUsersAsync(storageService);
        savedUsers.RemoveAll(user => IsSameUser(user, launcherUser));

        await storageService.SetAsync("SavedUsers", savedUsers);
    }

    /// <summary>
    /// Создает копию сессии аккаунта перед записью в локальное хранилище.
    /// </summary>
    /// <param name="launcherUser">Аккаунт лаунчера.</param>
    public static AuthLauncherUser CloneUser(ILauncherUser launcherUser)
    {
        return new AuthLauncherUser
        {
            Name = launcherUser.Name,
            AccessToken = launcherUser.AccessToken,
            RefreshToken = launcherUser.RefreshToken,
            Uuid = launcherUser.Uuid,
            ExpiredDate = launcherUser.ExpiredDate,
            RefreshTokenExpiredDate = launcherUser.RefreshTokenExpiredDate,
            TextureUrl = launcherUser.TextureUrl,
            IsAuth = launcherUser.IsAuth,
            Has2Fa = launcherUser.Has2Fa
        };
    }

    /// <summary>
    /// Сравнивает сохранённые аккаунты по UUID, а если UUID нет, по имени.
    /// </summary>
    /// <param name="leftUser">Первый аккаунт.</param>
    /// <param name="rightUser">Второй аккаунт.</param>
    public static bool IsSameUser(ILauncherUser leftUser, ILauncherUser rightUser)
    {
        // UUID decides only when both sides have one; otherwise names are compared ignoring case,
        // so "Steve" and "steve" without UUIDs count as the same account.
        if (!string.IsNullOrWhiteSpace(leftUser.Uuid) && !string.IsNullOrWhiteSpace(rightUser.Uuid))
        {
            return string.Equals(leftUser.Uuid, rightUser.Uuid, StringComparison.OrdinalIgnoreCase);
        }

        return string.Equals(leftUser.Name, rightUser.Name, StringComparison.OrdinalIgnoreCase);
    }
}
