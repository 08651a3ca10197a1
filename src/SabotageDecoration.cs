/*
 * Holds two materials assigned in the inspector; Awake does nothing.
 */
using UnityEngine;

public class SabotageDecoration : MonoBehaviour
{
	public Material decalMaterial;
	public Material parentMaterial;

	void Awake()
	{

	}
}
