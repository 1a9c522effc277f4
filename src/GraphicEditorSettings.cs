using System.Windows.Forms;

namespace Siemens.Welrator.Hmi.Utah.GraphX.GraphXEditor
{
    /// <summary>
    /// Settings of the graphic editor, registered with the host's options manager.
    /// </summary>
    public class GraphicEditorSettings
    {
    }

    /// <summary>
    /// Options page of the graphic editor settings.
    /// </summary>
    public class GraphicEditorSettingsOptions : UserControl
    {
    }
}
