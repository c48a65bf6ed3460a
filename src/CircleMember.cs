/*
 * Holds the labels showing one circle member's name and average score.
 */
using UnityEngine;

public class CircleMember : MonoBehaviour
{
	public UILabel Name;
	public UILabel AvgScore;


}
