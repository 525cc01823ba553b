/*
 * A dropdown that lists one button per class and is reused to pick either the main class or the
 * subclass. Initialize builds the buttons from the class list. Show opens the dropdown for one
 * role, switching its layout and arrow and marking the button that matches the current pick as
 * chosen. ApplyScreenInput turns a click or submit on a class button into classChosenSignal and
 * closes the dropdown, and it claims all input while open.
 */
using System.Collections.Generic;
using LansaLix;
using UnityEngine;
using UnityEngine.UI;

public class ClassSelectionDropdown : GameUISelectable
{
    public Signal<ClassData> classChosenSignal { get; } = new Signal<ClassData>();

    [SerializeField] LayoutGroup optionsRoot;
    [SerializeField] TransformResizer transformResizer;
    [SerializeField] GameObject mainClassArrow;
    [SerializeField] GameObject subClassArrow;

    List<ClassInfoButtonUI> classButtons;

    public void Initialize(List<ClassData> classes)
    {
        classButtons = GameObjectUtil.PopulateViewList<ClassData, ClassInfoButtonUI>(optionsRoot, classes);
    }

    public void Show(bool forMainClass, ClassData mainClass, ClassData subClass)
    {
        gameObject.SetActive(true);

        // The subclass role uses the resizer's alternative dimensions.
        transformResizer.ApplyAlternativeDimensions(!forMainClass);
        mainClassArrow.SetActive(forMainClass);
        subClassArrow.SetActive(!forMainClass);

        foreach (var classButton in classButtons)
        {
            // Assigning isSubClass refreshes each button, so descriptions match the role being
            // picked.
            classButton.isSubClass = !forMainClass;
            // Only the button holding the current pick for this role is marked chosen; in subclass
            // mode that is the one whose class equals subClass.
            classButton.SetChosen(classButton.classData == (forMainClass ? mainClass : subClass));
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public bool ApplyScreenInput(CoreInputControlMapping mapping, IGameUIComponent triggeredUI, InputManager.Controls triggeredMappingID)
    {
        // While hidden, the dropdown passes input on by returning false.
        if (!isActiveAndEnabled)
            return false;

        switch (triggeredMappingID)
        {
            case InputManager.Controls.Clicked:
            case InputManager.Controls.Submit:
                // A null triggeredUI yields null here and falls through to the close branch.
                var selectedClassInfoButton = triggeredUI?.component.GetComponent<ClassInfoButtonUI>();
                if (selectedClassInfoButton != null)
                {
                    classChosenSignal.Dispatch(selectedClassInfoButton.classData);
                    Close();
                }
                else if ((triggeredUI == null || !triggeredUI.IsGameUIComponent(this)))
                {
                    // close if the submit was triggered on something else
                    Close();
                }
                break;
            case InputManager.Controls.Close:
            case InputManager.Controls.Cancel:
            case InputManager.Controls.Escape:
                Close();
                break;
        }

        // Returns true for every input while open, including mappings the switch ignores.
        return true;
    }
}
