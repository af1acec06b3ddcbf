/*
 * Moves one player piece along a tile path with a Rigidbody. Setting a direction updates both the
 * velocity and a target rotation. At corners, applyCornerVelocity drops the speed, and FixedUpdate
 * then ramps it back to full speed. Update and FixedUpdate act only in the Active state; OnEnable
 * sets Idle, and Pause and Resume switch between Unactive and Active. Deactivation swaps overlay
 * particle shaders on child renderers for plain ones, then either disables the object at once or
 * runs a short slow-down and explosion. Skins are the direct children, collected in Start and
 * shown one at a time by name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Verto;

public class PlayerController : MonoBehaviour
{
	public enum playerStates { Idle, Active, Unactive }

    Rigidbody body;
    float currentSpeed;
    public float speed = 3.5f;
    public playerStates playerState;

    public bool smoothDirection;
    Quaternion targetDirection;

    public Transform explosion;
    public Transform camPFB;
	public PlayerCamera cam;
    public bool randomSkin;
    public Shader[] trailShaders;
    
    /// <summary>
    /// OffsetH and OffsetV both return this one value.
    /// </summary>
    float offsetH = 0.01f;
    public float OffsetH { get { return offsetH; } }
    public float OffsetV { get { return offsetH; } }

    Vector3 currentDirection = Vector3.forward;
    public Vector3 CurrentDirection { get { return currentDirection; } }

    int playerId;
    public int PlayerId { get { return playerId; } set { playerId = value; } }

    public Transform Transform
    {
        get { return transform; }
    }
    
    public float playerCornerSpeed= 2.2f;
    public float playerAccelerateTime = 0.15f;
    public float startAccelerationTime = -1f;

    public void SetCurrentDirection(Vector3 direction, int tileType)
    {
        currentDirection = direction;
        RotateTowardDirection(currentDirection, tileType);
        // Uses currentSpeed, so a turn made during a corner ramp keeps the ramped speed, and
        // FixedUpdate keeps applying it along the new direction.
        body.velocity = direction * currentSpeed;
    }

    public void Pause()
    {
        playerState = playerStates.Unactive;
        // Speed and direction are kept, so Resume restores the same motion.
        body.velocity = Vector3.zero;
    }

    public void Resume()
    {
        playerState = playerStates.Active;
        body.velocity = currentDirection * currentSpeed;
    }

    /// <summary>
    /// Builds Euler angles from an axis direction, for example (1,0,0) gives a yaw of 90 and
    /// (0,0,-1) gives a yaw of 180; tiles on the Z and X axes add a roll so the piece lies on walls.
    /// </summary>
    public void RotateTowardDirection(Vector3 direction, int tileType)
    {
        float xAngle = 0;
        float yAngle = 0;
        float zAngle = 0;

        if (direction.z < 0)
        {
			yAngle = 180;
        }
        else
        {
            // The y and x components are multiplied straight by ±90, so only unit axis directions
            // give clean angles: (0,1,0) gives a pitch of -90.
            xAngle = direction.y * -90;
            yAngle = direction.x * 90;
        }
		
        // On Z-axis tiles a downward direction sets the yaw to 180, and x movement adds a roll:
        // (1,0,0) gives a yaw of 90 and a roll of -90.
        if(tileType == Tile.TILE_CONST_AXIS_Z)
		{
			if(direction.y < 0)
			{
            	yAngle = 180;
        	}
			
			zAngle = direction.x * -90;
		}
		else if(tileType == Tile.TILE_CONST_AXIS_X)
		{
			// On X-axis tiles, z movement rolls by ±90 and vertical movement replaces the yaw, so
			// (0,-1,0) gives a pitch of 90 and a yaw of -90.
			zAngle = (direction.z * 90);
				
			if(direction.y != 0)
			{
            	yAngle = direction.y * 90;
        	}
        }

        targetDirection = Quaternion.Euler(xAngle, yAngle, zAngle);

        // With smoothing on, Update turns the piece toward targetDirection over several frames
        // instead.
        if (!smoothDirection)
            transform.rotation = targetDirection;
    }
    
    void Start()
    {
        // Passing true includes inactive children, so hidden skins are found; only direct children
        // count as skins.
        Transform[] pieces = GetComponentsInChildren<Transform>(true);
        foreach (Transform piece in pieces)
        {
            if (piece.parent == transform) skinPrefabs.Add(piece);
        }

		if (randomSkin) {
			// The random skin comes from the level's player entry for this piece's id, so PlayerId
			// must be set before Start runs.
			ActivateSkinByName(LevelController.Instance.GetPlayer (playerId).GetRandSkinName ());
		} else {
			ActivateSkinByName(VCore.get ().getCurrentSkin ());
		}
    }

    void OnEnable()
    {
        currentSpeed = speed;
        body = GetComponent<Rigidbody>();
		playerState = playerStates.Idle;
		// Uses the current rotation as the target so that smoothing does not turn toward a target
		// left over from a previous use.
		targetDirection = transform.rotation;

        // Passing false restores shaders saved by an earlier deactivation, undoing the swap when
        // the piece is enabled again.
        ChangeShaders(false);
    }

    void Update()
    {
        if (playerState != playerStates.Active) return;

        if (smoothDirection && Quaternion.Angle(transform.rotation, targetDirection) > 0)
        {
            // Lerps by 15 × deltaTime: at 60 fps, a quarter of the remaining angle closes each
            // frame.
            transform.rotation = Quaternion.Lerp(transform.rotation, targetDirection, Time.deltaTime * 15);
        }
    }

    void FixedUpdate()
    {
        if (playerState != playerStates.Active) return;

        // A negative value means no ramp is pending; applyCornerVelocity stores the start time
        // that begins one.
        if (startAccelerationTime > 0)
        {
            float t = (Time.time - startAccelerationTime) / playerAccelerateTime;

            if (t < 1)
            {
                // With a corner speed of 2.2, a speed of 3.5 and a 0.15 s ramp, after 0.075 s t is
                // 0.5 and the speed is 2.85.
                currentSpeed = Mathf.Lerp(playerCornerSpeed, speed, t);
            }
            else
            {
                currentSpeed = speed;
                // Clears the ramp so FixedUpdate stops rewriting the velocity until the next
                // corner.
                startAccelerationTime = -1;
            }

            body.velocity = currentDirection * currentSpeed;
        }
    }

    public void CreateCamera()
    {
		Transform cameraT = Instantiate(camPFB);
		cam = cameraT.GetComponent<PlayerCamera>();
        cam.player = this;
    }

    public void applyCornerVelocity()
    {
        body.velocity = currentDirection * playerCornerSpeed;
        startAccelerationTime = Time.time;
    }

    public void Deactivate(bool animate = true)
    {
        playerState = playerStates.Unactive;

        // Swaps the overlay shaders on child renderers before the explosion copies a material from
        // them.
        ChangeShaders();

        if (animate)
        {
			StartCoroutine(DieCoroutine());
			
			GameController.Instance.soundController.PlayDeathSound();
        }
        else
        {
            transform.gameObject.SetActive(false);
        }
    }

    IEnumerator DieCoroutine()
    {
        float duration = 0.2f;
        float startTime = Time.time;
        // The velocity at the moment of death fades linearly to zero over 0.2 s.
        Vector3 bodyVelocity = body.velocity;

        float t = 0;

        while (t < 1)
        {
            t = (Time.time - startTime) / duration;
            body.velocity = Vector3.Lerp(bodyVelocity, Vector3.zero, t);

            yield return null;
        }

        Transform newExplosion = Instantiate(explosion, transform.position, explosion.rotation);
        // Takes the material of the first active renderer found on the piece, so the explosion
        // matches the visible skin.
        newExplosion.GetComponent<Renderer>().material = transform.GetComponentInChildren<Renderer>().material;
        newExplosion.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.5f);

        transform.gameObject.SetActive(false);

        Destroy(newExplosion.gameObject);

    }

    Dictionary<Renderer, Shader> originalShaders = new Dictionary<Renderer, Shader>();

    /// <summary>
    /// With removeOverlay true, each renderer whose material uses one of the three overlay shaders
    /// gets the matching plain particle shader, and its original shader is stored per renderer.
    /// With false, the stored originals are put back. Renderers using any other shader are left
    /// untouched.
    /// </summary>
    void ChangeShaders(bool removeOverlay = true)
    {
        Shader overlayAdditive = Shader.Find("Custom/Particle Additive Overlay");
        Shader overlayAlpha = Shader.Find("Custom/Particle Alpha Overlay");
        Shader overlayPremultiply = Shader.Find("Custom/Particle Premultiply Overlay");
        Shader additive = Shader.Find("Particles/Additive");
        Shader alpha = Shader.Find("Particles/Alpha Blended");
        Shader premultiply = Shader.Find("Particles/Alpha Blended Premultiply");

        Renderer[] renderers = transform.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers)
        {
            if (removeOverlay)
            {
                if (r.material.shader == overlayAdditive)
                {
                    originalShaders[r] = r.material.shader;
                    r.material.shader = additive;
                }
                if (r.material.shader == overlayAlpha)
                {
                    originalShaders[r] = r.material.shader;
                    r.material.shader = alpha;
                }
                if (r.material.shader == overlayPremultiply)
                {
                    originalShaders[r] = r.material.shader;
                    r.material.shader = premultiply;
                }
            }
            else if (originalShaders.ContainsKey(r))
            {
                r.material.shader = originalShaders[r];
            }
        }
    }

    public void AlignCamera()
    {
        if (cam != null)
            cam.AlignWithPlayer();
    }

    public List<Transform> skinPrefabs = new List<Transform>();

    public void ActivateSkinByName(string name)
    {
        foreach (Transform t in skinPrefabs)
        {
            // The skin whose name matches becomes active; if nothing matches, every skin is
            // hidden.
            t.gameObject.SetActive(name == t.name);
        }
    }
    
    public void ActivateSkinPrefab(int index)
    {
        // Out-of-range indices are ignored.
        if (index >= 0 && index < skinPrefabs.Count)
            ActivateSkinByName(skinPrefabs[index].name);
    }

    public void OnEnterAlternativePath(Tile[] path)
    {
    }

    void OnDestroy()
    {        
        // The camera is a separate instance created in CreateCamera, so it is destroyed together
        // with the player.
        if (cam != null)
			Destroy(cam.gameObject);
    }

}
