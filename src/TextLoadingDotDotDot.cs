/*
 * Captures a Text's original string in Awake and, from each enable, appends one, two then three
 * dots every half second in a repeating cycle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TextLoadingDotDotDot : MonoBehaviour
{
    Text _text;
    string _original;

    private void Awake()
    {
        _text = GetComponent<Text>();
        _original = _text.text;
    }

    protected void OnEnable()
    {

        StartCoroutine(DoAnimation());
    }

    protected IEnumerator DoAnimation()
    {
        string dots = string.Empty;

        while (true)
        {
            dots += ".";
            _text.text = (_original + dots);

            // The text cycles through ".", "..", "..." and then starts again from one dot.
            if (dots.Length >= 3)
            {
                dots = string.Empty;
            }

            yield return new WaitForSeconds(0.5f);
        }
    }
}
