/*
 * Reads the mode from settings on every access, defaulting to Light. It raises PropertyChanged for
 * Mode after a new value is saved and applied.
 */
using System.ComponentModel;
using PelsaTra.Models;
using PelsaTra.Store;
using PelsaTra.Views;

namespace PelsaTra.Services;

/// <summary>应用亮/暗模式：保存在设置中，启动时与切换时应用。</summary>
public sealed class ThemeService : INotifyPropertyChanged
{
    private const string ModeKey = "themeMode";
    private readonly AppSettings _settings;

    public event PropertyChangedEventHandler? PropertyChanged;

    public ThemeService(AppSettings settings)
    {
        _settings = settings;
        Theme.ApplyAppTheme(Mode);
    }

    public ThemeMode Mode
    {
        get => _settings.GetEnum(ModeKey, ThemeMode.Light);
        set
        {
            // Setting the same mode again does nothing: there is no write, no reapply and no
            // event.
            if (value == Mode) return;
            _settings.SetEnum(ModeKey, value);
            Theme.ApplyAppTheme(value);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Mode)));
        }
    }
}
