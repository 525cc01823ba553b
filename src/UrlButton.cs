/*
 * Opens the serialized url when the player submits on the button this component belongs to, and
 * plays the button's activation sound first.
 */
using LansaLix;
using UnityEngine;

[RequireComponent(typeof(GameUISelectableButton))]
public class UrlButton : MonoBehaviour, IGameUISubComponent
{
    [SerializeField]
    private string url;

    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // Handles only a Submit whose triggered UI carries this exact component; returning true
        // reports the input as handled.
        if(triggeredMappingID == InputManager.Controls.Submit && triggeredUI?.GetUISubComponent<UrlButton>() == this)
        {
            Activate();
            return true;
        }
        return false;
    }

    public virtual void Activate()
    {
        SoundManager.PlayButtonActivatedSfxSignal.Dispatch(GetComponent<GameUISelectableButton>());
        GoToUrl();
    }

    protected void GoToUrl()
    {
        Application.OpenURL(url);
    }
}
