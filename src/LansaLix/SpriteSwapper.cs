using System.Collections.Generic;
using LansaLix.Logging;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Switches a UI image between authored sprites: SetSprite picks one by index, SetAlternativeSprite
/// picks between the normal sprite (index 0) and the alternative (index 1). As a data view of bool
/// it shows the alternative sprite for true, so a row of them can mark one entry of a list.
/// </summary>
public class SpriteSwapper : MonoBehaviour, IDataView<bool>
{
    [SerializeField] private Image _target;
    [SerializeField] private List<Sprite> _sprites = new List<Sprite>();

    private Image Target => _target != null ? _target : (_target = GetComponent<Image>());

    public void SetSprite(int index)
    {
        Image target = Target;
        if (target == null) {
            Log.Warning(LogGroups.UI, $"SpriteSwapper on {name} has no image");
            return;
        }
        if (index < 0 || index >= _sprites.Count) {
            Log.Warning(LogGroups.UI, $"SpriteSwapper on {name} has no sprite {index} ({_sprites.Count} sprites)");
            return;
        }
        target.sprite = _sprites[index];
    }

    public void SetAlternativeSprite(bool useAlternative)
    {
        SetSprite(useAlternative ? 1 : 0);
    }

    public void Set(bool useAlternative, int index)
    {
        SetAlternativeSprite(useAlternative);
    }

    public void Clear()
    {
        SetAlternativeSprite(false);
    }
}
