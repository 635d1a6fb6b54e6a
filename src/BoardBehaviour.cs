/*
 * Holds one board's grid origin and its highlight and blocked tile objects, and hides every
 * highlight object on Awake.
 */
using UnityEngine;
using Mijnlieff.Model;

public class BoardBehaviour : MonoBehaviour
{
	public GridCoordinate origin;
	public GameObject[] tileHightlight;
	public GameObject[] tileBlocked;
	
	void Awake ()
	{
		for (int i = 0; i < tileHightlight.GetLength(0); i++)
		{
			tileHightlight[i].SetActive (false);
		}
	}
	 
	void Update ()
	{
	}
}
