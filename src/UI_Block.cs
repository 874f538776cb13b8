/*
 * Holds references to a UI block's icon, fill image, text, event trigger and plus and minus
 * buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UI_Block : MonoBehaviour
{
    public Image iconImage;
    public Image fillImage;
    public Text text;

    public EventTrigger eventTrigger;

    public Button plusButton;
    public Button minusButton;
}
