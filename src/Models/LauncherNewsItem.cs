/*
 * Immutable news entry whose constructor values are stored once in get-only properties.
 */
using System;

namespace Gml.Launcher.Models;

/// <summary>
/// Новость на главной странице.
/// </summary>
public class LauncherNewsItem(string title, string content, DateTime date, string url)
{
    public string Title { get; } = title;

    public string Content { get; } = content;

    public DateTime Date { get; } = date;

    public string Url { get; } = url;
}
