// Stand-in for the WPF UI library's theme service, which is not served here; App only registers it.
namespace Wpf.Ui
{
    public interface IThemeService
    {
    }

    public class ThemeService : IThemeService
    {
    }
}
