/*
 * Builds rich-text markup from the inspector fields, and runs in the editor as well as in play
 * mode. Ticking MakeIT acts as a button. On the next Update the tags are wrapped and the string is
 * shown in Result.
 */
using UnityEngine;

[ExecuteInEditMode]
public class StyliishTextMaker : MonoBehaviour
{
    [SerializeField] private string MainText;
    [SerializeField] private bool Bold;
    [SerializeField] private bool Italic;
    [SerializeField][Range(1, 100)] private int Size;
    [SerializeField] private Color TextColor;
    [Header("Button")]
    [SerializeField] private bool MakeIT;
    [Header("Result:")]
    [SerializeField][TextArea(2, 4)] private string Result;

    private void Update()
    {
        if (MakeIT)
        {
            string tempText = MainText;
            // Clearing the flag right away makes each tick produce a single result.
            MakeIT = false;

            if (Bold)
            {
                tempText = "<b>" + tempText + "</b>";
            }

            if (Italic)
            {
                tempText = "<i>" + tempText + "</i>";
            }

            // A size of 1 adds no size tag.
            if (Size > 1)
            {
                tempText = "<size=" + Size.ToString() + ">" + tempText + "</size>";
            }

            // Colour is always the outermost tag, and alpha is dropped. For "Hi", bold, size 20
            // and red, the result is <color=#FF0000><size=20><b>Hi</b></size></color>.
            tempText = "<color=#" + ColorUtility.ToHtmlStringRGB(TextColor) + ">" + tempText + "</color>";

            Result = tempText;
        }
    }
}
