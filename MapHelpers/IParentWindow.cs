/*
 * Declares a contract for a window host that can set its title, show and hide.
 */
namespace MapHelpers
{
    public interface IParentWindow
    {
        void SetTitle(string sTitle);
        void ShowWindow();
        void HideWindow();
    }
}
