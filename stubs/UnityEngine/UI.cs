// Stand-in for Unity (Canvas, UI, TextMeshPro, UnityEvent): a plain replacement so the game's scripts build and run outside the engine.
using UnityEngine.Events;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void RemoveListener(UnityAction call) => calls -= call;
        public void Invoke() => calls?.Invoke();
    }

    public class UnityEvent<T0>
    {
        UnityAction<T0> calls;
        public void AddListener(UnityAction<T0> call) => calls += call;
        public void RemoveListener(UnityAction<T0> call) => calls -= call;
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
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1;
    }

    public class Slider : Behaviour
    {
        float v;
        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

        public float value
        {
            get => v;
            set
            {
                if (v != value)
                {
                    v = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class Toggle : Behaviour
    {
        bool on = true;
        public UnityEvent<bool> onValueChanged { get; set; } = new UnityEvent<bool>();

        public bool isOn
        {
            get => on;
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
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
