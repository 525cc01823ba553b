/*
 * A button state sub-component that tints an Image with the active colour while active, and with
 * the default colour otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonStateColorToggle : ButtonStateSubComponent
     {
         [SerializeField] Image image;
         [SerializeField] Color defaultColor;
         [SerializeField] Color activeColor;
         
         protected override void SetActive(bool active)
         {
             image.color = active ? activeColor : defaultColor;
         }
     }
