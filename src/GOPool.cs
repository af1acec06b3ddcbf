/*
 * Hands out reusable tile GameObjects kept in a list, with a parallel list of in-use flags that
 * always has the same length and indexes. GetGameObject reuses the first free entry, or clones the
 * source and appends the clone as in use. It then resets the object's scale, position, active
 * state and material; rotation is only set when cloning. FreeGameObject destroys a tile's rock and
 * star, then returns its object to the pool, or destroys the object if the pool never held it.
 * Cleanse destroys every pooled object and can refill the pool with inactive clones.
 */
using UnityEngine;
using System.Collections.Generic;

public class GOPool {

	private List<GameObject> pool;
	private List<bool> inUse;
	private int preferredSize;

	public GOPool() : this(65) {
	}

	public GOPool(int capacity) {
		preferredSize = capacity;
		pool = new List<GameObject>(capacity);
		inUse = new List<bool>(capacity);
	}

	public GameObject GetGameObject(GameObject src, Vector3 position, Quaternion rotation) {
		for(int i = 0; i < pool.Count; i++) {
			if(!inUse[i]) {
				inUse[i] = true;
				// The scan is linear, so the lowest free index is always reused first.
				return RecycleGameObject(pool[i], position);
			}
		}

		GameObject newItem = CreateObject(src, position, rotation);
		pool.Add(newItem);
		inUse.Add(true);
		return RecycleGameObject(newItem, position);//Instantiated as in use
	}

	private GameObject CreateObject(GameObject src, Vector3 position, Quaternion rotation) {
		return UnityEngine.Object.Instantiate(src, position, rotation);
	}

	private GameObject RecycleGameObject(GameObject tileObj, Vector3 position) {
		tileObj.transform.localScale = Vector3.one;
		tileObj.transform.position = position;
		tileObj.SetActive (true);

		//Restore default tile color
		MeshRenderer mr = tileObj.GetComponent<MeshRenderer>();
		// Resets the plain tile material, overwriting for example the gold material that an
		// earlier alternative-path use left on the object.
		mr.material = ColorController.Instance.tileMaterial;

		return tileObj;
	}

	public void FreeGameObject(Tile t) {
		//Destroy attached objects as well
		if(t.Rock != null) {
			UnityEngine.Object.Destroy(t.Rock.gameObject);
			t.Rock = null;
		}

		if(t.Star != null) {
			UnityEngine.Object.Destroy(t.Star.gameObject);
			t.Star = null;
		}


		if(t.Transform != null) {
			GameObject tileObj = t.Transform.gameObject;
			for(int i = 0; i < pool.Count; i++) {
				if(object.ReferenceEquals(tileObj, pool[i])) {
					tileObj.SetActive (false);					//Return to pool as not in use
					inUse[i] = false;
					return;
				}
			}
			UnityEngine.Object.Destroy(tileObj);
		}
	}

	/// <summary>Destroys all cached GameObjects and empties queues.
	/// </summary>
	public void Cleanse(Transform parent, GameObject quadObj, bool prepareNew = true) {
		for(int i = 0; i < pool.Count; i++) {
			UnityEngine.Object.Destroy(pool[i]);
		}
		pool.Clear();
		inUse.Clear();

		if(prepareNew) {
			Vector3 origin = Vector3.zero;
	        // Prefilled clones sit inactive at the origin under the parent, with flags set to
	        // false, so GetGameObject takes them before it clones anything new.
	        for (int i = 0; i < preferredSize; i++) {
				GameObject newItem = CreateObject(quadObj, origin, quadObj.transform.rotation);
				newItem.transform.parent = parent;
				newItem.SetActive(false);					//Return to pool as not in use
				pool.Add(newItem);
				inUse.Add(false);
	        }
		}
	}
}
