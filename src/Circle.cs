/*
 * Holds a circle's data and shows its name up to the first comma on a child label, so "Family,x"
 * shows "Family".
 */
using UnityEngine;
using System.Collections.Generic;


public class Circle : MonoBehaviour
{
    public string circleId;
    public string circleName;
    public string circleType;
    public bool IsValidCircle = false;

    public List<string> userNames = new List<string>();

    public void UpdateName()
    {
        GetComponentInChildren<UILabel>().text = circleName.Split(new char[] { ',' })[0];
    }
}
