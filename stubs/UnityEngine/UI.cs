// Stand-in for Unity (Canvas, UI, TextMeshPro, UnityEvent): a plain replacement so the game's scripts build and run outside the engine.
namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        public void Invoke()
        {
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Image : Graphic
    {
    }

    public class Slider : Behaviour
    {
        public float value { get; set; }
    }

    public class Toggle : Behaviour
    {
        public bool isOn { get; set; } = true;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
