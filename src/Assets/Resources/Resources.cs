/*
 * Fixed Russian interface texts exposed as static read-only properties that XAML binds to by name.
 * Each property returns its literal on every read, so changing a shown text means editing that
 * literal here.
 */
namespace Gml.Launcher.Assets.Resources;

/// <summary>
/// Тексты интерфейса лаунчера.
/// </summary>
public static class Resources
{
    public static string Back => "Назад";
    public static string ModsList => "Моды";
    public static string Login => "Логин";
    public static string Password => "Пароль";
    public static string AuthButtonText => "Войти";
    public static string TwoFactorTitle => "Подтверждение входа";
    /// <summary>
    /// The six-digit length is only stated in this text; nothing here checks the code.
    /// </summary>
    public static string TwoFactorDescription => "Введите шестизначный код из приложения-аутентификатора.";
    public static string OnServers => "На серверах";
    public static string PlayersShort => "игр.";
    public static string Play => "Играть";
    public static string Settings => "Настройки";
    public static string Reinstall => "Переустановить";
    public static string Delete => "Удалить";
}
