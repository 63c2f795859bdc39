// Stand-in for outside code that is not rebuilt: the DevionGames.UIWidgets namespace (imported, unused).
namespace DevionGames.UIWidgets
{
    static class UIWidgetsNamespace
    {
    }
}
