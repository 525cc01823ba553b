/*
 * Fills a button with a class's title, description and icon, and dims it when marked as chosen.
 * Set activates the object, stores the class and refreshes; Clear hides the object and drops the
 * class. Assigning isSubClass refreshes immediately, so the description switches between the class
 * text and the subclass text. SetChosen changes the button state and text alpha independently of
 * the stored class.
 */
using LansaLix;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof (GameUISelectableButton))]
public class ClassInfoButtonUI : MonoBehaviour, IDataView<ClassData>, IDataViewBase
{
    // SERIALIZED FIELDS /////////////////////////////////////////////////
    [SerializeField] private TMP_Text titleLabel;
    [SerializeField] private TMP_Text descriptionLabel;
    [SerializeField] private ColorSwapper bgColorSwapper;
    [SerializeField] private Image icon;

    // VARIABLES /////////////////////////////////////////////////////////
    public ClassData classData { get; private set; }
    private GameUISelectableButton _button;
    /// <summary>
    /// Looked up on first use and cached; RequireComponent ensures the component is present on this
    /// object.
    /// </summary>
    private GameUISelectableButton button => _button ?? (_button = GetComponent<GameUISelectableButton>());

    private bool _isSubClass = false;
    public bool isSubClass
    {
        get { return _isSubClass; }
        // Refreshing here makes a button that already shows a class switch its description at
        // once.
        set { _isSubClass = value; Refresh(); }
    }



    // PRIVATE METHODS ///////////////////////////////////////////////////
    private void Refresh()
    {
        // With no class, nothing is rewritten and the labels keep their previous content.
        if (classData != null)
        {
            if (titleLabel != null)
                TextMeshProHelper.SetTextSafe(titleLabel, classData.GetTitle());

            if (descriptionLabel != null)
                TextMeshProHelper.SetTextSafe(descriptionLabel, isSubClass ? classData.GetSubclassDescription() : classData.GetDescription());

            if (icon)
                icon.sprite = classData.GetIcon();
        }
    }

    private void AdjustTextColor(bool chosen)
    {
        // Chosen entries drop to half alpha (0.5), while all others use full alpha (1).
        var alpha = chosen ? 0.5f : 1f;

        if (titleLabel)
            titleLabel.color = titleLabel.color.SetAlpha(alpha);
        
        if (descriptionLabel)
            descriptionLabel.color = descriptionLabel.color.SetAlpha(alpha);

        if (bgColorSwapper)
            bgColorSwapper.SetAlternativeColor(chosen);
    }

    // PUBLIC METHODS ////////////////////////////////////////////////////
    public void Set(ClassData data, int index)
    {
        gameObject.SetActive(true);

        classData = data;
        
        Refresh();
    }

    public void SetChosen(bool chosen)
    {
        // Chosen maps to the Activated state, and everything else maps to Enabled.
        button.SetState(chosen ? GameUISelectableButton.State.Activated : GameUISelectableButton.State.Enabled);
        AdjustTextColor(chosen);
    }

    public void Clear()
    {
        gameObject.SetActive(false);
        classData = null;
    }
}
