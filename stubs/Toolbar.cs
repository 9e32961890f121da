// Stand-in for the Toolbar plug-in, which can't be had here: ToolbarManager gives one button for each namespace
// and id (a second add replaces the first), and the host clicks the buttons that are visible in the current scene.
using System.Collections.Generic;
using System.Linq;

namespace Toolbar
{
    public class ClickEvent { }

    public delegate void ClickHandler(ClickEvent e);

    public interface IVisibility
    {
        bool Visible { get; }
    }

    public class GameScenesVisibility : IVisibility
    {
        private readonly GameScenes[] scenes;

        public GameScenesVisibility(params GameScenes[] scenes)
        {
            this.scenes = scenes;
        }

        public bool Visible { get { return scenes.Contains(HighLogic.LoadedScene); } }
    }

    public interface IButton
    {
        string TexturePath { get; set; }
        string ToolTip { get; set; }
        bool Visible { get; set; }
        IVisibility Visibility { get; set; }
        event ClickHandler OnClick;
    }

    public class Button : IButton
    {
        public string TexturePath { get; set; }
        public string ToolTip { get; set; }
        public bool Visible { get; set; }
        public IVisibility Visibility { get; set; }
        public event ClickHandler OnClick;

        public void Click()
        {
            if (Visible && (Visibility == null || Visibility.Visible))
            {
                OnClick?.Invoke(new ClickEvent());
            }
        }
    }

    public class ToolbarManager
    {
        public static ToolbarManager Instance;
        public Dictionary<string, Button> buttons = new Dictionary<string, Button>();

        public IButton add(string ns, string id)
        {
            return buttons[ns + "." + id] = new Button();
        }
    }
}
