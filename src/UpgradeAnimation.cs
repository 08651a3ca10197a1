/*
 * Plays a rising effect for the named child building. A mask is placed at the building's Bottom
 * point and turned to the building's upright direction. The building is pushed one mask height
 * down along that direction and then eases back to its local position. The mask is destroyed after
 * two seconds.
 */
using UnityEngine;
using DG.Tweening;

public class UpgradeAnimation : MonoBehaviour {

	public void UpgradeBuilding (string name) {
		GameObject mask = Instantiate (Resources.Load ("City/BuildingMaskPrefab")) as GameObject;
		GameObject building = transform.Find (name).gameObject;
		Vector3 buildingPosition = building.transform.position;
		Vector3 bottomPosition = building.transform.Find ("Bottom").transform.position;
		mask.transform.position = bottomPosition;
		building.GetComponent<Renderer> ().sortingOrder = mask.GetComponent<Renderer> ().sortingOrder + 1;
		// This is the angle of the bottom-to-centre vector minus 90, so the mask's up axis follows
		// the building. For example, a centre straight above the bottom gives atan2 = 90 and an
		// angle of 0.
		float rotationAngle = Mathf.Atan2 (buildingPosition.y - bottomPosition.y, buildingPosition.x - bottomPosition.x) * 180 / Mathf.PI - 90;
		mask.transform.rotation = Quaternion.AngleAxis (rotationAngle, Vector3.forward);

		float dy = mask.GetComponent<tk2dUIMask> ().size.y;
		mask.transform.Translate(new Vector3(0, -dy));
		// calc buildingposition offsset
		Vector3 offset = Quaternion.AngleAxis(rotationAngle - transform.rotation.eulerAngles.z, Vector3.forward) * (new Vector3(0, -dy));
		Vector3 localPosition = building.transform.localPosition;
		building.transform.Translate (offset);

		mask.transform.parent = building.transform.parent;

		building.transform.DOLocalMove (localPosition, 3).SetDelay (0.2f).SetEase (Ease.OutExpo);

		Destroy (mask, 2.0f);
	}
}
