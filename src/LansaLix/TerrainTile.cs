using UnityEngine;
using LansaLix;

namespace LansaLix
{
// Physical presentation of a terrain single tile
// including simple motion.
// NOTE: Also expects sibling system controller to
// provide motion determination.
public class TerrainTile : MonoBehaviour
{
	public const float defaultPathSpeed = 6.0f;

	/// <summary>
	/// The last argument looks like a closeness threshold; SetPathSpeed passes the same value
	/// again.
	/// </summary>
	protected CoreInterp _interp = new CoreInterp( CoreInterp.Method.kITLinear, defaultPathSpeed, 1e-05f );

	// Motion to match other tiles.
	public bool inMotion { get; protected set; } = false;
	protected Vector3 _currentDestination;

	// Reference to renderer for collider operations.
	protected MeshRenderer _rendererCached;

	//--------------------------------------------------------------------
	public MeshRenderer render
	{
		get
		{
			// NOTE: Don't need opposite change because assumed
			// to be valid for lifetime of instantiation.
			if( _rendererCached == null )
			{
				// Searches inactive children as well, because pooled tiles are hidden when width
				// is first read.
				_rendererCached = GetComponentInChildren<MeshRenderer>( true );
			}

			return _rendererCached;
		}
	}

	// Used for determining appearance timing with other tiling.
	public float width
	{
		get
		{
			if( render != null )
			{
				// Bounds are in world space, so width follows the tile's scale; it reads zero when
				// there is no renderer.
				return render.bounds.size.x;
			}
			return 0.0f;
		}
	}

	//--------------------------------------------------------------------
	// external API to manage visibility.
	public void Show( bool isActive = true )
	{
		this.gameObject.SetActive( isActive );
	}

	// Determine rate of change for tile(s).
	public void SetPathSpeed( float speed )
	{
		_interp.Set( CoreInterp.Method.kITLinear, speed, 1e-05f );
	}

	// Compute a new position.
	public void SetPosition( Vector3 pos )
	{
		this.transform.position = pos;
		// Setting the destination to the current position stops any leftover motion toward an
		// older target.
		_currentDestination = this.transform.position; // Prevent motion.
		inMotion = false;
	}

	// Update motion to current destination.
	// NOTE: Caller expect target to be valid.
	public void SetDestination( Vector3 pos )
	{
		_currentDestination = pos;
		inMotion = true;
	}

	//--------------------------------------------------------------------
	// Update physical transform based upon current destination.
	private void UpdatePosition()
	{
		if( inMotion )
		{
			// Compute new position.
			var calcPos = new Vector3();
			// Motion ends when the interpolator reports it has arrived; TerrainManager watches for
			// that to recycle the leader.
			inMotion = _interp.AsVector(
				this.transform.position, _currentDestination,
				Time.deltaTime, out calcPos );

			// Change physical position.
			this.transform.position = calcPos;
		}
	}

	//--------------------------------------------------------------------
	protected virtual void Awake()
	{ }

	protected virtual void Start()
	{ }

	protected virtual void Update()
	{
		UpdatePosition();
	}
}
}
