/*
 * Pulses the font size of a TextMeshProUGUI on the same object along a sine wave every frame.
 */
using UnityEngine;
using TMPro;

public class TextSizeSine : MonoBehaviour
{
    [SerializeField] private float amplitude = 0;
    [SerializeField] private float period = 0;
    [SerializeField] private float minSize = 0;

    private TextMeshProUGUI text = default;

    void Start()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    void Update()
    {
        if (text == null)
            return;

        // Size swings between minSize + 1 - amplitude and minSize + 1 + amplitude; with minSize 20
        // and amplitude 4 it ranges from 17 to 25. period scales time.
        text.fontSize = Mathf.Abs(minSize + ((amplitude * Mathf.Sin(Time.time * period)) + 1));
    }
}
