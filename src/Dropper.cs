/*
 * Holds a ball under the dropper, moves the dropper sideways with the held mouse button and draws
 * a dotted aim line below the ball each frame. On release the ball is handed to physics and the
 * parent Pachinko is told. Update does nothing until CreateNewBall has set a ball, and it stops
 * again once DropBall clears it, so the two calls alternate.
 */
using UnityEngine;

public class Dropper : MonoBehaviour {

	private PachinkoBall ball;
	private LineRenderer lineRenderer;
	private Vectrosity.VectorLine line;

	// temp
	private float dropperRange = 3.3f;

	/// <summary>
	/// Vectrosity's 3D canvas is shared by every VectorLine, so this puts all lines on the Default
	/// layer and one sorting step behind this object's mesh, so the aim line draws behind the
	/// dropper.
	/// </summary>
	void Start()
	{
		Vectrosity.VectorLine.canvas3D.gameObject.layer = LayerMask.NameToLayer("Default");
		Vectrosity.VectorLine.canvas3D.sortingLayerID = GetComponent<MeshRenderer>().sortingLayerID;
		Vectrosity.VectorLine.canvas3D.sortingOrder = GetComponent<MeshRenderer>().sortingOrder - 1;
	}

	void Update ()
	{
		if (ball)
		{
			if (Input.GetMouseButton(0))
			{
				Vector3 pos = transform.localPosition;
				pos.x = tk2dCamera.Instance.ScreenCamera.ScreenToWorldPoint(Input.mousePosition).x;
				// The pointer's world x is written into the local x and clamped to ±dropperRange.
				// A pointer at x 5 gives 3.3, and one at -4 gives -3.3.
				pos.x = Mathf.Min(Mathf.Max(-dropperRange, pos.x), dropperRange);
				transform.localPosition = pos;

				float ballSize = ball.GetComponent<CircleCollider2D>().radius;
				// Three rays start one unit below the ball, at its center and at 0.9 of its radius
				// to each side, so the aim looks for the nearest thing under the ball's width.
				RaycastHit2D hitLeft = Physics2D.Raycast(ball.transform.position + Vector3.down + Vector3.left * ballSize * .9f, -Vector2.up);
				RaycastHit2D hitRight = Physics2D.Raycast(ball.transform.position + Vector3.down + Vector3.right * ballSize * .9f, -Vector2.up);
				RaycastHit2D hitCenter = Physics2D.Raycast(ball.transform.position + Vector3.down, -Vector2.up);

				// Of the rays that hit something, the one with the smallest distance is kept (a miss
				// has distance 0, so it never wins over a hit).
				RaycastHit2D shortestHit = hitRight.collider == null || (hitLeft.collider != null && hitLeft.distance < hitRight.distance) ? hitLeft : hitRight;
				shortestHit = hitCenter.collider == null || (shortestHit.collider != null && shortestHit.distance < hitCenter.distance) ? shortestHit : hitCenter;
				
				if (line != null)
				{
					// Last frame's line is destroyed before a new one is built, so at most one aim
					// line exists at a time.
					Vectrosity.VectorLine.Destroy(ref line);
				}

				// If a peg is nearest, the line runs straight down to the peg's height. Its x is
				// forced to the ball's x, so the line stays vertical even when the peg is off to
				// one side.
				if (shortestHit.collider != null && shortestHit.collider.tag == "PachinkoPeg")
				{
					int pointsCount = 30;
					Vector3[] points = new Vector3[pointsCount];
					// There is one color for each pair of points, so the 30 points form 15 dashes.
					Color[] fadedColors = new Color[pointsCount / 2];
					Vector3 origin = ball.transform.position;
					Vector3 target = shortestHit.collider.transform.position;
					target.x = origin.x;
					Vector3 dir = target - origin;
					int fadedColorIndex = 0;
					for (int i = 0; i < pointsCount; i += 2)
					{
						// Dash k runs from k/15 to (k+1)/15 of the way to the target. For example,
						// dash 0 covers 0 to about 0.067 of the distance.
						float percentage = (float)fadedColorIndex / (pointsCount / 2);
						points[i] = origin + dir * percentage;

						percentage = (float)(fadedColorIndex + 1) / (pointsCount / 2);
						points[i + 1] = origin + dir * percentage;

						percentage = (float)(fadedColorIndex + 1) / (pointsCount / 2);
						// Only the final dashes fade. Dash 13 has a ratio of 14/15, about 0.93, so
						// its alpha is about 0.07. Dash 14 has a ratio of 1, so its alpha is 0.
						// Every earlier dash falls under 0.9 and keeps alpha 1.
						if (percentage < .9f)
						{
							percentage = 0;
						}
						fadedColors[fadedColorIndex] = new Color(1, 1, 1, 1 - percentage);
		
						fadedColorIndex++;
					}
					line = new Vectrosity.VectorLine("line", points, Resources.Load("Pachinko/DottedLine", typeof(Material)) as Material, 12.0f);
					line.textureScale = 1;
					line.Draw3DAuto();
					// This scrolls the dotted texture with time. C# keeps the sign of the
					// remainder, so at t = 1 the offset is -3 % 2 = -1.
					line.textureOffset = -Time.time * 3 % 2;
					line.smoothColor = true;
					line.SetColors(fadedColors);
				}
				else
				{
					// When nothing is hit, or what is hit is not a peg, a plain line is drawn 12
					// units straight down from the ball.
					Vector3[] points = new Vector3[4];
					points[0] = ball.transform.position;
					points[1] = ball.transform.position + Vector3.down * 12;
					line = new Vectrosity.VectorLine("line", points, Resources.Load("Pachinko/DottedLine", typeof(Material)) as Material, 12.0f);
					line.textureScale = 1;
					line.Draw3D();
					line.textureOffset = -Time.time * 3 % 2;
				}
			}
			// The release is checked apart from the hold, so the ball drops on the frame the
			// button comes up.
			if (Input.GetMouseButtonUp(0))
			{
				DropBall();
			}
		}
	}

	/// <summary>
	/// Clearing isKinematic lets physics take over the ball. Nulling the reference stops Update
	/// from steering it until the next CreateNewBall.
	/// </summary>
	private void DropBall()
	{
		ball.GetComponent<Rigidbody2D>().isKinematic = false;
		ball = null;
		if (line != null)
		{
			Vectrosity.VectorLine.Destroy(ref line);
		}
		GetComponentInParent<Pachinko>().OnBallDropped();
	}

	public void CreateNewBall()
	{
		// Spawns a ball as a child 0.253 units below the dropper. It is kinematic, so it follows
		// the dropper instead of falling.
		ball = (Instantiate(Resources.Load("Pachinko/Ball")) as GameObject).GetComponent<PachinkoBall>();
		ball.transform.parent = transform;
		ball.transform.localPosition = Vector3.down * .253f;
		ball.GetComponent<Rigidbody2D>().isKinematic = true;
	}
}
