// Stand-in for NGUI's input components: UIInput, UIToggle, UIEventTrigger and UIButtonMessage.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A text field: value is shown by the UILabel on the same object; onChange runs when value changes.</summary>
public class UIInput : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();

    private string mValue = "";

    /// <summary>
    /// Setting it writes the text into the label first, then runs onChange if the value really changed.
    /// A callback may set value again (it re-enters and runs onChange for the new text).
    /// </summary>
    public string value
    {
        get { return mValue; }
        set
        {
            string v = value ?? "";
            bool changed = v != mValue;
            mValue = v;
            GetComponent<UILabel>().text = v;
            if (changed)
                EventDelegate.Execute(onChange);
        }
    }
}

/// <summary>A checkbox: a tap flips value; onChange runs only when value changes.</summary>
public class UIToggle : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();

    private bool mValue;

    public bool value
    {
        get { return mValue; }
        set
        {
            if (value == mValue)
                return;
            mValue = value;
            EventDelegate.Execute(onChange);
        }
    }

    // Click message (a tap on the toggle's object).
    void OnClick()
    {
        value = !value;
    }
}

/// <summary>Runs onClick on a click, and onPress when the object is pressed down.</summary>
public class UIEventTrigger : MonoBehaviour
{
    public List<EventDelegate> onClick = new List<EventDelegate>();
    public List<EventDelegate> onPress = new List<EventDelegate>();

    void OnClick()
    {
        EventDelegate.Execute(onClick);
    }

    void OnPress(bool pressed)
    {
        if (pressed)
            EventDelegate.Execute(onPress);
    }
}

/// <summary>On a click, sends functionName to target (its own object when none) with the clicked object.</summary>
public class UIButtonMessage : MonoBehaviour
{
    public GameObject target { get; set; }
    public string functionName { get; set; }

    void OnClick()
    {
        if (string.IsNullOrEmpty(functionName))
            return;
        GameObject receiver = target != null ? target : gameObject;
        receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
