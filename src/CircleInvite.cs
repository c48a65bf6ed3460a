/*
 * Handles a pending circle invitation: accept and decline each open a confirmation popup, and the
 * confirming callback hands this invite to ProfileUIManager.
 */
using UnityEngine;

public class CircleInvite : MonoBehaviour
{

    public UILabel circleName;
    public string circleID;
    public string circleSenderFirstName;
    public string actualCircleName;
    public string circleType;

    public void OnInvitePressed()
    {
        // Only the part of the name before the first comma appears in the prompt.
        PopupManager.inst.ShowPopupWithOptions("Do you want to join " + circleSenderFirstName + "\'s " + actualCircleName.Split(new char[] { ',' })[0] + " circle ?", OnCircleJoined);
    }

    public void OnDeclinePressed()
    {
        PopupManager.inst.ShowPopupWithOptions("Do you want to decline the request?", OnCircleDeclined);
    }
    public void OnCircleJoined()
    {
        ProfileUIManager.instance.AcceptInvite(this);
    }

    public void OnCircleDeclined()
    {
        ProfileUIManager.instance.DeclineInvite(this);
    }


}
