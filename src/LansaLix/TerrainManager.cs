using System.Collections.Generic;
using UnityEngine;
using LansaLix;
using LansaLix.Core;

namespace LansaLix
{
// Display tiling terain tiles moving to left to provide visuals.
// New tiles are picked at random from the pool.
public class TerrainManager : MonoBehaviour, IClient
{
	// States for state machine.
	public enum State
	{
	 // Wait for OK to create tiles.
	 Initialize,

	 // Try to select next tiles for use.
	 // Assign position as first displayed tile.
	 // Assign initial destintion and speed.
	 // Move to animate state.
	 SelectTiles,

	 // Animating tiles.
	 AnimateTiles,

	 // Releasing tiles.
	 DisposeTiles,
	}

	//--------------------------------------------------------------------
	[SerializeField] private float _tileFloorY = -25.0f; // Assume all tiles occupy same Y value.
	/// <summary>
	/// Units per second passed to every tile's interpolator, unless the static preference is on.
	/// </summary>
	[SerializeField] private float _defaultTileSpeed = 20.0f;
	[SerializeField][Tooltip("Gap between tiles as percent of prefab width.")]
	private float _tilingGap = -0.002f;
	/// <summary>
	/// Tiles live in exactly one of these two lists; retrieve and release move them between the
	/// lists.
	/// </summary>
	private List<TerrainTile> _tilesFree = new List<TerrainTile>(10);
	/// <summary>
	/// Index 0 is always the leading tile, the one that moves; the rest are placed behind it each
	/// frame.
	/// </summary>
	private List<TerrainTile> _tilesActive = new List<TerrainTile>(10);

	// Connection to tiles to display.
	private List<TerrainTile> _tilePrefabs;

	// Animation controller.
	private StateMachine<State> _fsm;

	// Desired configuration.  Assume each prefab is identical in size.
	private float _tileWidth;
	/// <summary>
	/// Set to 2.5 tile widths left of the origin, so a tile 10 wide stops at x = -25.
	/// </summary>
	private Vector3 _tileDestination; // All tiles move to common X destination.
	/// <summary>
	/// Reused each frame so no new vector is allocated while laying out followers.
	/// </summary>
	private Vector3 _followerPos; // Tile behind another to take its position.

	public float tileFloorCoord { get { return _tileFloorY; } }
	public List<TerrainTile> activeTiles { get { return _tilesActive; } }

	// List of effects to spawn and whether it should be disabled when using the 
	// static background preference.
	private List<BackgroundData.EnvironmentFX> _environmentFX = new List<BackgroundData.EnvironmentFX>();

	// -- Preferences
	private PreferencesManager preferencesManager;
	private bool _isStatic;

	//--------------------------------------------------------------------
	public void NewProviderAvailable( IProvider newProvider )
	{
		// Registering the listener and applying the current value here makes a preference already
		// set take effect at once.
		if( DepInjector.MapProvider( newProvider, ref preferencesManager ) )
		{
			preferencesManager.battleBackgroundStaticChanged.AddListener( SetMovingFromPrefs );
			SetMovingFromPrefs( preferencesManager.BattleBackgroundStaticEnabled );
		}
	}

	public void ProviderRemoved( IProvider removeProvider )
	{	
		DepInjector.UnmapProvider( removeProvider, ref preferencesManager );
	}

	public void NewProviderFullyInstalled( IProvider newProvider )
	{

	}

	//--------------------------------------------------------------------
	// Given a list of prefabs to initialize with, setup all starting
	// conditions then permit generation states to proceed.
	public void GenerateBackground( List<TerrainTile> tilePrefabs )
	{
		_tilePrefabs = tilePrefabs;

		// Create enough tiles to fill visible dispaly area.  
		// Remaing in pool for timing delays.
		GenerateTilePool();

		// Prepare state definition to restart generation.
		_fsm = StateMachine<State>.Initialize( this, State.Initialize );
		// Every state is reached only by these transitions; no route leads back out of
		// DisposeTiles.
		_fsm.AddTransitionsToState( State.Initialize, State.SelectTiles, State.AnimateTiles );
		_fsm.AddTransitionsToState( State.SelectTiles, State.AnimateTiles );
		_fsm.AddTransitionsToState( State.AnimateTiles, State.DisposeTiles );

		// Make any first-time path speed changes.
		UpdatePathSpeed();
	}


	/// <summary>
	/// Given a list of EnvironmentFX from a BackgroundData, spawn and parent the effect under the given root.
	/// The list of spawned effects is stored in _environmentFX and updated whenever the "Battle Background" preference
	/// is changed.
	/// </summary>
	/// <param name="environmentFX">The BackgroundData.EnvironmentFX in the BackgroundData asset.</param>
	/// <param name="fxRoot">The parent Transform of the effects.</param>
	public void GenerateEnvironmentFX( BackgroundData.EnvironmentFX environmentFX, Transform fxRoot )
	{
		BackgroundData.EnvironmentFX spawnedEffect = new BackgroundData.EnvironmentFX();
		spawnedEffect.fxObject = UnityEngine.Object.Instantiate( environmentFX.fxObject, fxRoot );
		spawnedEffect.disableWhenStatic = environmentFX.disableWhenStatic;
		_environmentFX.Add( spawnedEffect );

		UpdateEnvironmentFX();
	}

	//--------------------------------------------------------------------
	// Update path speed for all tiles.
	private void UpdatePathSpeed()
	{
		// A tiny nonzero speed stands in for zero, so the leading tile still creeps toward its
		// destination and the loop logic keeps its state.
		float runtimeSpeed = _isStatic ? 0.000001f : _defaultTileSpeed;
		foreach( TerrainTile tile in _tilesFree )
		{
			tile.SetPathSpeed( runtimeSpeed );
		}
		foreach( TerrainTile tile in _tilesActive )
		{
			tile.SetPathSpeed( runtimeSpeed );
		}
	}

	/// <summary>
	/// Enable or disable effects depending on if the _isStatic flag is true or false using the
	/// disableWhenStatic flag.
	/// </summary>
	private void UpdateEnvironmentFX()
	{
		foreach( BackgroundData.EnvironmentFX fx in _environmentFX )
		{
			if( _isStatic && fx.disableWhenStatic )
			{
				fx.fxObject.SetActive( false );
			}
			else
			{
				fx.fxObject.SetActive( true );
			}
		}
	}

	//--------------------------------------------------------------------
	// Create enough terrain tile instances to fill available display frame.
	// This gives us a physical pool to help with timing offsets.
	private void GenerateTilePool()
	{
		// With no prefabs the width stays zero and the pools stay empty, so every later retrieve
		// returns null.
		if( _tilePrefabs.Count > 0 )
		{
			// Assume each prefab is same size.
			var tileInstance = _tilePrefabs[0];
			_tileWidth = tileInstance.width;
			// The destination is fixed at pool creation; changing the floor Y afterwards will not
			// move it.
			_tileDestination.Set( -2.5f * _tileWidth, _tileFloorY, 0.0f );

			// Create enought prefabs to show two or three at a time.  This
			// sets aside some for off-views that must appear at the correct
			// time later on.
			for( int i = 0; i < 2; i++ )
			{
				// Two copies of each prefab go into the pool, so with three prefabs there are six
				// tiles for the four slots used.
				foreach( var tile in _tilePrefabs )
				{
					// Each tile prefab is placed into pool.
					var newTile = Object.Instantiate( tile, this.transform );

					// Turn off as is not vislbe.
					if( newTile != null )
					{
						newTile.Show( false );
						newTile.SetPathSpeed( _defaultTileSpeed );
						_tilesFree.Add( newTile );
					}
				}
			}
		}
	}

	// Return a random tile instance for use.  Special states use the
	// return to provide reset, loop and other state-based offsets, but
	// generally the return is used to retrieve a tile for motion.
	private TerrainTile RetrieveRandomTile()
	{
		if( _tilesFree != null && _tilesFree.Count > 0 )
		{
			// Random choice from the free list only, so a tile that is already showing is never
			// picked twice.
			var tile = CoreUtil.RandomElement( _tilesFree, RngId.NonDeterministic );
			if( tile != null )
			{
				_tilesFree.Remove( tile );
				_tilesActive.Add( tile );
				return tile;
			}
		}
		return null;
	}

	// Transition a pool element back to use.
	private void ReleaseTerrainTile( TerrainTile tile )
	{
		// Ignores tiles not in the active list, so a double release cannot add a duplicate to the
		// free pool.
		if ( _tilesActive.Find(
			(TerrainTile match) => match == tile ) != null )
		{
			// Remove from active list.
			_tilesActive.Remove( tile );

			// Reset new state.
			tile.Show( false );

			// Return to free pool.
			_tilesFree.Add( tile );
		}
	}

	// CHange a tile's position to a known consistent height.
	// Also, set to show.
	private void PlaceTile( TerrainTile tile, int tileSlot )
	{
		// Slot n puts the tile's X at (n - 0.5) widths, so slot -1 sits at -1.5 widths and slot 2
		// at 1.5 widths.
		var destinationPos = new Vector3(
		 -0.5f * _tileWidth + (tileSlot * _tileWidth),
		 _tileFloorY, 0.0f );
		tile.SetPosition( destinationPos );
		tile.Show( true );
	}

	private void BeginTileMotion( TerrainTile tile )
	{
		tile.SetDestination( _tileDestination );
	}

	private void SetMovingFromPrefs( bool isStatic )
	{
		_isStatic = isStatic;
		UpdatePathSpeed();
		UpdateEnvironmentFX();
	}

	private void Initialize_Enter()
	{}

	private void Initialize_Update()
	{
		// Kick off tile motion regardless of whether
		// we have the expected number of prefabs.
		_fsm.ChangeState( State.SelectTiles );
	}

	private void SelectTiles_Enter()
	{
		// First, offscreen.
		var tile = RetrieveRandomTile();
		if( tile != null )
		{
			// Only this first tile gets a destination; the others are dragged along behind it in
			// AnimateTiles_Update.
			PlaceTile( tile, -1 ); // -1.5
			BeginTileMotion( tile );
		}

		// First onscreen.
		tile = RetrieveRandomTile();
		if( tile != null )
		{
			PlaceTile( tile, 0 ); // -0.5
		}

		// Second onscreen.
		tile = RetrieveRandomTile();
		if( tile != null )
		{
			PlaceTile( tile, 1 );
		}

		// Third onscreen.
		tile = RetrieveRandomTile();
		if( tile != null )
		{
			PlaceTile( tile, 2 );
		}
	}

	private void SelectTiles_Update()
	{
		_fsm.ChangeState( State.AnimateTiles );
	}

	private void AnimateTiles_Enter()
	{}

		// On motion transition.
	private void AnimateTiles_Update()
	{
		// The leading tile moves on its own; when it arrives it is recycled and the next tile in
		// the list takes over the lead.
		if( activeTiles.Count > 0 )
		{
			var leadingTile = activeTiles[ 0 ];
			if( !leadingTile.inMotion )
			{
				// Release offscreen tile.
				ReleaseTerrainTile( leadingTile );

				// Get new tile for offscreen
				// leading position.
				var newTile = RetrieveRandomTile();
				if( newTile != null )
				{
					// The new tile is appended at the end of the active list; the follower layout
					// below repositions it straight away.
					PlaceTile( newTile, 2 );
				}

				// Leading tile becomes active tile again.
				leadingTile = activeTiles[ 0 ];
				// Re-read after release, since the old leader has been removed from index 0.
				BeginTileMotion( leadingTile );
			}

			// Other active tiles will always follow the leading tile.
			_followerPos.Set( leadingTile.transform.position.x + (1.0f + _tilingGap) * _tileWidth, _tileFloorY, 0.0f );
			for( int i = 1; i < activeTiles.Count; i++ )
			{
				activeTiles[ i ].SetPosition( _followerPos );
				_followerPos.x += (1.0f + _tilingGap) * _tileWidth;
			}
		}
	}

	//--------------------------------------------------------------------
	private void Start()
	{
		DepInjector.AddClient( this );
	}

	private void OnDestroy()
	{
		// The manager may never have been mapped, so the null check stops destruction from
		// throwing.
		preferencesManager?.battleBackgroundStaticChanged.RemoveListener( SetMovingFromPrefs );
		DepInjector.RemoveClient( this );
	}
}
}
