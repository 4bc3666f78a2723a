using UnityEngine;
using System.Collections;

/// <summary>
/// Drives one throw as a timeline on alpha: 0 to 1 flies out to the clicked point, 1 to 2 circles
/// the center, 2 to 3 eases home, then resets.
/// </summary>
public class Boomerang : MonoBehaviour {
	public Transform playerObj;
	public Transform collectFab;
	public Transform treeFab;
	public AudioClip coinSound;
	public AudioClip throwSound;
	
	private Player player;
	private float alpha;
	private Vector3 origPos;
	private Vector3 camPos;
	private Quaternion camRot;
	private bool collided;
	private bool collected;
	private int treeCnt = 0;

	private float fireSpeed = 800;
	private Vector3 beginPoint = Vector3.zero;
	private Vector3 finalPoint = new Vector3(0, 0, 30);
	private Vector3 centerPoint = Vector3.zero;

	public int iter = 1;

	// Use this for initialization
	void Start () {
		player = playerObj.GetComponent<Player>();
		
		origPos = transform.position;	

		camPos = Camera.main.transform.position;
		camRot = Camera.main.transform.rotation;

		iter = 1;

		ResetStage(true);
	}
	
	// Update is called once per frame
	void Update () {
		// If we have boomerang to throw, check if we need to throw it
		if (player.hasBoom && Input.GetMouseButtonDown(0)) {
			Debug.Log("Mouse down");
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit)) {
				// no throwing behind player
				if (hit.point.x > playerObj.position.x) {
					Debug.LogWarning("Trying to throw behind player");
					return;
				}
				player.hasBoom = false;
				beginPoint = hit.point;
				finalPoint = beginPoint;
				// Mirroring z across zero makes the center lie on the z = 0 line, so the circle
				// swings round to the other side. A hit at (-10, 0, 8) gives a center of (-10, 0,
				// 0).
				finalPoint.z = -finalPoint.z;
				centerPoint = Vector3.Lerp(beginPoint, finalPoint, .5f);

				audio.PlayOneShot(throwSound);
			}
		} // End mouse down check

		// While the boomerang is in hand nothing below runs, so alpha stays at zero between
		// throws.
		if (player.hasBoom) {
			return;
		}

		// Handle boomerang collision
		if (collided) {
			// If we click around the camera after collecting coin,
			// spin boomerang back to us
			if (Input.GetMouseButtonDown(0)) {
				// After a tree hit, a click resets. If a collect was also hit, the new level's
				// collect point gets replaced a second time.
				if (collected) {
					collected = false;
					ResetStage();
					createCollect();
				} else {
					ResetStage();
				}
			} else {
				Camera.main.transform.RotateAround(centerPoint, Vector3.up, 3*Time.deltaTime);
			}

			return;
		}

		alpha += Time.deltaTime;
		
		if (alpha > 0 && alpha < 1) {
			transform.position = Vector3.Lerp(origPos, beginPoint, alpha);
		} else if (alpha >= 1 && alpha <= 2) {
			// The turn direction follows the side of the click so the arc curves back toward the
			// player rather than away.
			if (beginPoint.z > 0) {
				transform.RotateAround(centerPoint, Vector3.down, 180*Time.deltaTime);
			} else {
				transform.RotateAround(centerPoint, Vector3.up, 180*Time.deltaTime);
			}
		} else if (alpha > 2 && alpha < 3) {
			// Lerping from the current position, not a fixed start, makes the return ease in and
			// land exactly on origPos once alpha reaches 3.
			transform.position = Vector3.Lerp(transform.position, origPos, alpha-2);
		}

		// The hasBoom check keeps the reset from running again if a click already reset the stage
		// this frame.
		if (alpha >= 3) {
			if (!player.hasBoom) {
				ResetStage();
			}
		} else {
			transform.Rotate(transform.forward * alpha * 5 * 4);
		}

		// Spin the camera when the boom hits a collection point
		if (collected) {
			Camera.main.transform.RotateAround(centerPoint, Vector3.up, 10*Time.deltaTime);
		}
	}

	/**
	 * Creates a collect point to pick up before player can throw again
	 */
	private Transform createCollect() {
		// Remove the old collect point
		GameObject[] collects = GameObject.FindGameObjectsWithTag("Collect");
		for(int i = 0; i < collects.Length; i++) {
			Destroy(collects[i]);
		}

		int cnt = 0;
		// If trees cover every spot within 15 units, the 1000th try is taken anyway.
		while(true) {
			cnt++;
			Vector3 pos = new Vector3(Random.Range(-30.0f, 15.0f), 6, Random.Range(-30.0f, 45.0f));

			// Sphere Trace for obstacles
			Collider[] cols = Physics.OverlapSphere(pos, 15);
			bool success = true;
			for (int i = 0; i < cols.Length; i++) {
				if (cols[i].CompareTag("Obstacle")) {
					success = false;
					break;
				}
			}

			if (success || cnt >= 1000) {
				Debug.Log("Found collect pos in " + cnt);
				return Instantiate(collectFab, pos, Quaternion.identity) as Transform;
			}
		}
	}

	/*
	 * Creates the trees according to the number we have
	 */
	private void createObstacles() {
		// Remove the old obstacles
		GameObject[] obs = GameObject.FindGameObjectsWithTag("Obstacle");
		for (int i = 0; i < obs.Length; i++) {
			Destroy(obs[i]);
		}

		// Make the new obstacles
		for (int i = 0; i < treeCnt; i++) {
			Vector3 pos = new Vector3(Random.Range(-30.0f, 15.0f), 0, Random.Range(-30.0f, 45.0f));
			Instantiate(treeFab, pos, Quaternion.identity);
		}
	}

	/**
	 * Resets the state so we can throw a new boomerang.
	 * Can also leave the old collect point intact
	 */
	public void ResetStage(bool fullReset = false) {
		Debug.LogWarning("Resetting stage");
		player.hasBoom = true;
		transform.position = origPos;
		Camera.main.transform.position = camPos;
		Camera.main.transform.rotation = camRot;
		collided = false;
		alpha = 0;
		rigidbody.useGravity = false;
		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;

		// If we need to move on to the next stage
		if (collected || fullReset) {
			// If this isn't because of a full reset request, increment against the game mechanics
			if (!fullReset) {
				iter++;
				Debug.Log("Iteration: " + iter);
				// Trees grow at level 2 and at every multiple of 4. Levels 2, 4 and 8 give 1, 2
				// and 3 trees.
				if (iter == 2 || iter % 4 == 0) {
					treeCnt++;
				}
			}
			if (fullReset) {
				treeCnt = 0;
			}
			createObstacles();
			createCollect();
			collected = false;
		}

		// Send out the current iteration
		StartCoroutine(SendProgress());
	}

	/**
	 * Hit the collection point
	 */
	void OnTriggerEnter(Collider other) {
		if (other.gameObject.CompareTag("Collect")) {
			collected = true;
			audio.PlayOneShot(coinSound);
			Destroy(other.gameObject);
			Debug.LogWarning("Hit collect!");
		}
	}

	/**
	 * Sends the player progress to the server
	 */
	private IEnumerator SendProgress() {
		// The random r value varies the URL on each call.
		string outUrl = "http://brivolin.example/ludum/?go=48&pid=" + SystemInfo.deviceUniqueIdentifier +
						"&plat=" + WWW.EscapeURL(SystemInfo.operatingSystem) + 
						"&iter=" + iter + "&r=" + UnityEngine.Random.Range(10000, 90000);

		WWW req = new WWW(outUrl);
		float elapsedTime = 0f;
		while (!req.isDone) {
			elapsedTime += Time.deltaTime;
			// Gives up after 10 seconds of frame time, so a stalled request cannot keep the
			// coroutine running forever.
			if (elapsedTime > 10f) {
				Debug.Log("playerData break-ing on elapsedtime > 10");
				break;
			}
			yield return null;
		}

		if (!req.isDone || !string.IsNullOrEmpty(req.error)) {
			Debug.Log(string.Format("Fail on req\n{0}", req.error));
			yield break;
		}

		string resp = req.text;
		yield return null;
	}

	/**
	 * Something touched us
	 */
	void OnCollisionEnter(Collision other) {
		if (other.gameObject.CompareTag("Obstacle")) {
			collided = true;

			// Let gravity take over beyond that
			rigidbody.useGravity = true;
			other.gameObject.audio.Play();
		}
	}
}
