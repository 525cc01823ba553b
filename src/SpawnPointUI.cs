/*
 * Links a collider-backed UI object to a room and a spawn point, and keeps a highlight sprite in
 * sync with that collider. SetParentRoom looks up the BoxCollider, and the other methods read it,
 * so the room must be set before Start, Update or SetHighlightEnabled run. Each frame, Update
 * resizes the highlight to the collider and turns it on or off when the hitbox-display condition
 * changes.
 */
using UnityEngine;
using LansaLix;
using Object = UnityEngine.Object;

[RequireComponent(typeof(BoxCollider))]
public sealed class SpawnPointUI : MonoBehaviour, IGameUISubComponent
{
    [SerializeField]
    private SpriteRenderer highlight;

    [SerializeField]
    private GameUISelectableWithNavigation selectable;
    public IGameUIComponent SelectableComponent => this.selectable;

    private RoomState _roomState;
    private SpawnPoint _spawnPoint;
    public BoxCollider BoxCollider { get; private set; }
    public Vector3 InitialColliderSize { get; private set; }

    private bool hitboxDisplayEnabled = false;

    public RoomState GetParentRoom()
    {
        return this._roomState;
    }

    public SpawnPoint GetParentSpawnPoint()
    {
        return this._spawnPoint;
    }

    void Start()
    {
        this.SetHighlightEnabled(false, Color.white);
    }

    private void Update()
    {
        // Copied every frame so the highlight follows collider resizes done elsewhere.
        this.highlight.size = this.BoxCollider.size;

        bool setHighlightActive = this.ShouldDisplayHitBoxHighlight();
        // The highlight is only rewritten when its wanted state differs from its current one,
        // which avoids resetting the colour every frame.
        if (setHighlightActive != this.highlight.enabled)
        {
            this.SetHighlightEnabled(setHighlightActive, Color.white);
        }
    }

    private bool ShouldDisplayHitBoxHighlight()
    {
        return this.hitboxDisplayEnabled
            && this._spawnPoint != null
            && this._spawnPoint.GetCharacterState() != null
            && this.BoxCollider.enabled;
    }

    public void SetParentRoom(RoomState room)
    {
        this._roomState = room;
        // The collider is cached here and its size at this moment is kept as InitialColliderSize.
        this.BoxCollider = GetComponent<BoxCollider>();
        InitialColliderSize = this.BoxCollider.size;
    }

    public void SetParentSpawnPoint(SpawnPoint spawnPoint)
    {
        this._spawnPoint = spawnPoint;
        // Uses the world position, which is the room root plus the point's local position, so the
        // spawn point needs its room owner set first.
        this.transform.position = this._spawnPoint.GetPosition();
        this.name = "SpawnPointUI " + spawnPoint.ToString();
    }

    public void SetHighlightEnabled(bool setVisible, Color highlightColor)
    {
        if (this.highlight == null)
        {
            return;   
        }
        setVisible = setVisible && this.BoxCollider.enabled;
        bool shouldDisplayHitboxHighlight = ShouldDisplayHitBoxHighlight();
        // The highlight shows if it was requested while the collider is enabled, or if hitbox
        // display is on and the point holds a character.
        this.highlight.enabled = setVisible || shouldDisplayHitboxHighlight;
        this.highlight.color = highlightColor;
    }

    public void DisplayHitbox(bool setEnabled)
    {
        this.hitboxDisplayEnabled = setEnabled;
        this.SetHighlightEnabled(this.hitboxDisplayEnabled, Color.white);
    }
}
