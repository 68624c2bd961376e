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

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) => calls += call;
        public void Invoke(T0 arg0) => calls?.Invoke(arg0);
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

    // Setting a new value calls onValueChanged, as moving the slider does.
    public class Slider : Behaviour
    {
        public class SliderEvent : Events.UnityEvent<float>
        {
        }

        float current;
        public SliderEvent onValueChanged { get; } = new SliderEvent();

        public float value
        {
            get => current;
            set
            {
                if (current != value)
                {
                    current = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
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
