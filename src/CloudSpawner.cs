/*
 * Every spawnSpeed seconds, loads a City/Cloud child and, on a coin flip, makes it a near cloud
 * (larger, sort order 2, quicker) or a far one (smaller, order 1, slower); each tweens 25 units
 * along local x, then destroys itself.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class CloudSpawner : MonoBehaviour
{
	public float spawnSpeed;
	public float cloudTweenDuration;
	
	private float spawnTimer;
	
	void Awake()
	{
		spawnTimer = 0f;
	}
	
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
		spawnTimer -= Time.deltaTime;
		// Destroyed clouds leave the child count, so the cap of 15 refills as tweens finish.
		if (spawnTimer <= 0f && transform.childCount < 15)
		{
			spawnTimer = spawnSpeed;
			GameObject cloudObj = (GameObject)Instantiate(Resources.Load("City/Cloud"));
			cloudObj.transform.parent = transform;
			if (UnityEngine.Random.value <= 0.5f)
			{
				// Integer Range excludes its max, giving offsets -3 to 2 and sprites cloud1 to
				// cloud4.
				cloudObj.transform.Translate(0, UnityEngine.Random.Range(-3, 3), 0);
				cloudObj.GetComponent<tk2dSprite>().SetSprite(string.Format("cloud{0}", UnityEngine.Random.Range(1, 5)));
				float scale = UnityEngine.Random.Range(0.7f, 1f);
				cloudObj.transform.localScale = new Vector3(scale * Utils.GetRandomDirection(), scale, 1);
				cloudObj.GetComponent<tk2dSprite>().SortingOrder = 2;
				// SetRelative makes 25 an offset from the current x; duration varies ±20% around
				// cloudTweenDuration.
				cloudObj.transform.DOLocalMoveX(25f, cloudTweenDuration * UnityEngine.Random.Range(0.8f, 1.2f)).SetRelative().SetEase(Ease.Linear).OnComplete(() => Destroy(cloudObj));
			}
			else
			{
				cloudObj.transform.Translate(0, UnityEngine.Random.Range(0, 5), 0);
				cloudObj.GetComponent<tk2dSprite>().SetSprite(string.Format("cloud{0}", UnityEngine.Random.Range(1, 5)));
				float scale = UnityEngine.Random.Range(0.3f, 0.5f);
				cloudObj.transform.localScale = new Vector3(scale * Utils.GetRandomDirection(), scale, 1);
				cloudObj.GetComponent<tk2dSprite>().SortingOrder = 1;
				cloudObj.transform.DOLocalMoveX(25f, cloudTweenDuration * UnityEngine.Random.Range(2f, 2.5f)).SetRelative().SetEase(Ease.Linear).OnComplete(() => Destroy(cloudObj));
			}
		}
	}
}
